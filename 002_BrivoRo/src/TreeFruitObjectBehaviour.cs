/*
 * Tree fruit view: after each step it sets the planted flag from the simulation, and each frame it
 * flags a miss unless an issued PlantIntent succeeded.
 */
using System;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.TreeFruit;
using UnityEngine;

public class TreeFruitObjectBehaviour : HoldableObjectBehaviour
{
    [SerializeField, AnimatorParameter]
    private int Anim_WasPlanted;
    
    public override Type SimulationType => typeof(TreeFruitObject);

    public override void AfterStep()
    {
        base.AfterStep();
        Animator.TrySetBool(Anim_WasPlanted, ((TreeFruitObject)GridObject).WasPlanted);
    }

    protected override void Update()
    {
        base.Update();
        var plantIntent = GridObject.FindIssuedIntent<PlantIntent>();
        // No plant intent at all also counts as a miss.
        Animator.TrySetBool(Anim_DidUseMiss, plantIntent == null || !plantIntent.DidSucceed);
    }
}
