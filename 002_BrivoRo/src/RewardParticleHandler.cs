/*
 * Emits single particles whose alpha encodes which reward fired and its amount. Emit is fed by the
 * character's reward loop and, in the editor, by number keys.
 */
using System;
using BrivoRo.Animo.Rewards;
using UnityEngine;
using UnityEngine.InputSystem;

public class RewardParticleHandler : MonoBehaviour
{
    public ParticleSystem ParticleSystem;

    public int ColumnCount = 6;
    public int RowCount = 5;

    private RewardAmounts _debugAmount = RewardAmounts.Zero;
    
    public void Emit(RewardAmounts amount, int rewardIndex)
    {
        // Each amount maps to a row from 0 to 5, with Zero sharing row 0 with Minus100. Any other
        // value throws.
        var row = amount switch
        {
            RewardAmounts.Minus100 => 0,
            RewardAmounts.Minus10 => 1,
            RewardAmounts.Minus1 => 2,
            RewardAmounts.Zero => 0,
            RewardAmounts.Plus1 => 3,
            RewardAmounts.Plus10 => 4,
            RewardAmounts.Plus100 => 5,
            _ => throw new ArgumentOutOfRangeException(nameof(amount), amount, null)
        };

        // With the defaults the total is 30. Reward index 1 with Plus10 (row 4) gives i = 10 and
        // an alpha of about 0.333. With the defaults, reward indices 0 to 4 keep the alpha below
        // 1.
        var i = rewardIndex * ColumnCount + row;
        var total = RowCount * ColumnCount;
        var t = (float)i / total;
        var parameters = new ParticleSystem.EmitParams { startColor = new Color(1,1,1,t)};
        ParticleSystem.Emit(parameters, 1);
    }


    /// <summary>
    /// Editor-only debug input. Shift with a digit selects the amount to emit. Digits 1 to 5 alone
    /// emit the selected amount with reward index 0 to 4, and digit 6 only selects Plus100.
    /// </summary>
    private void Update()
    {
        if(!Application.isEditor)
            return;

        var keyboard = Keyboard.current;
        var isShifting = keyboard.shiftKey.isPressed;
        
        if(keyboard.digit1Key.wasPressedThisFrame)
        {
            if (isShifting)
                _debugAmount = RewardAmounts.Minus100;
            else
                Emit(_debugAmount, 0);
        }
        
        if(keyboard.digit2Key.wasPressedThisFrame)
        {
            if (isShifting)
                _debugAmount = RewardAmounts.Minus10;
            else
                Emit(_debugAmount, 1);
        }
        
        if(keyboard.digit3Key.wasPressedThisFrame)
        {
            if(isShifting)
                _debugAmount = RewardAmounts.Minus1;
            else
                Emit(_debugAmount, 2);
        }
        
        if(keyboard.digit4Key.wasPressedThisFrame)
        {
            if(isShifting)
                _debugAmount = RewardAmounts.Plus1;
            else
                Emit(_debugAmount, 3);
        }
        
        if(keyboard.digit5Key.wasPressedThisFrame)
        {
            if(isShifting)
                _debugAmount = RewardAmounts.Plus10;
            else
                Emit(_debugAmount, 4);
        }
        
        if(keyboard.digit6Key.wasPressedThisFrame)
        {
            if(isShifting)
                _debugAmount = RewardAmounts.Plus100;
        }
    }
}
