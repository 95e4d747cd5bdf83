/*
 * Animates a held flower. It flags failed uses and maps its remaining steps to a wilt amount.
 */
using System;
using UnityEngine;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Intents;

public class FlowerObjectBehaviour : HoldableObjectBehaviour
{
    public override Type SimulationType { get => typeof(FlowerObject); }

    [AnimatorParameter][SerializeField] int Anim_WiltedAmount;

    private FlowerObject Flower { get => (FlowerObject)GridObject; }

    public override void AfterStep()
    {
        base.AfterStep();
    }

    protected override void Update()
    {
        base.Update();

        UseIntent useIntent = GridObject.FindIssuedIntent<UseIntent>();
        Animator.TrySetBool(Anim_DidUseMiss, useIntent != null && !useIntent.DidSucceed);

        // Wilt rises from 0 to 1 as StepsBeforeFlowerWilts falls. With StepsToWilt 10 and 3 steps
        // left it is 0.7, and counts outside 0..StepsToWilt are clamped.
        Animator.SetFloat(Anim_WiltedAmount, 1.0f - Mathf.Clamp01((float)Flower.StepsBeforeFlowerWilts/FlowerObject.StepsToWilt));
    }
}
