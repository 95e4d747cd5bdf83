/*
 * Plays the axe's hit sound after each simulation step and drives its miss animation flag. After a
 * step, it looks for a slash intent the axe issued and, if it finds one, plays a sound chosen from
 * what was slashed. Each frame, Update sets the miss flag while it finds a slash intent that did
 * not succeed.
 */
using FMODUnity;
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Objects.FlowerSeed;
using BrivoRo.Animo.Objects.FlowerSprout;
using BrivoRo.Animo.Objects.Tree;
using BrivoRo.Animo.Objects.TreeFruit;
using BrivoRo.Animo.Objects.TreeSprout;
using BrivoRo.Animo.Objects.TreeWithFruits;
using UnityEngine;


public class AxeObjectBehaviour : HoldableObjectBehaviour
{
    public override Type SimulationType => typeof(AxeObject);

    [SerializeField] private EventReference SFX_HitTree;
    [SerializeField] private EventReference SFX_HitSoft;
    [SerializeField] private EventReference SFX_Miss;

    /// <summary>
    /// The sets are matched on exact runtime type, so a subclass of a listed type is in neither
    /// set.
    /// </summary>
    private static readonly HashSet<Type> hitTreeTypes = new HashSet<Type>
    {
        typeof(TreeSproutObject),
        typeof(TreeObject),
        typeof(TreeWithFruitsObject),
    };
    private static readonly HashSet<Type> hitSoftTypes = new HashSet<Type>
    {
        typeof(BallObject),
        typeof(TreeFruitObject),
        typeof(FlowerObject),
        typeof(FlowerSproutObject),
        typeof(FlowerSeedObject),
    };

    public override void AfterStep()
    {
        base.AfterStep();
        var axe = (AxeObject)GridObject;
        var hitIntent = axe.FindIssuedIntent<SlashIntent>();
        if (hitIntent == null)
            return;
        EventReference sfx = GetSfx(hitIntent);
        AudioManager.PlaySound(sfx, this);
    }

    private EventReference GetSfx(SlashIntent hitIntent)
    {
        // The first slashed object that is in either set decides the sound, and an empty list or
        // no match gives the miss sound. For example, slashing a ball and then a tree plays the
        // soft sound, because the ball comes first.
        foreach (var slashedObject in hitIntent.SlashedObjects)
        {
            if (hitTreeTypes.Contains(slashedObject.GetType()))
                return SFX_HitTree;
            if (hitSoftTypes.Contains(slashedObject.GetType()))
                return SFX_HitSoft;
        }
        return SFX_Miss;
    }

    protected override void Update()
    {
        base.Update();
        var axe = (AxeObject)GridObject;
        var hitIntent = axe.FindIssuedIntent<SlashIntent>((it) => !it.DidSucceed);
        Animator.TrySetBool(Anim_DidUseMiss, hitIntent != null);
    }
}
