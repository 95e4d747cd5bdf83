/*
 * Wilted flower view that sets its wilted-amount animator float to a fixed 1 every frame before
 * the base update.
 */
using System;
using BrivoRo.Animo.Objects.WiltedFlower;
using UnityEngine;

public class WiltedFlowerObjectBehaviour : HoldableObjectBehaviour
{
    [SerializeField, AnimatorParameter]
    private int Anim_WiltedAmount;
    
    public override Type SimulationType => typeof(WiltedFlowerObject);

    protected override void Update()
    {
        Animator.SetFloat(Anim_WiltedAmount, 1f);
        base.Update();
    }


}
