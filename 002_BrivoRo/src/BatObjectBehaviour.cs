/*
 * Shows the bat's swing effect and plays hit sounds after each simulation step, and sets its miss
 * animation flag each frame. AfterStep first returns the swing effect to the bat. Then, if the bat
 * issued a smack intent and a holder is known, it moves the effect under the grid anchor at the
 * holder's position and turns it to face the holder's direction. Finally it plays one sound for
 * each smacked object that matches a category.
 */
using FMODUnity;
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Bat;
using UnityEngine;

public class BatObjectBehaviour : HoldableObjectBehaviour
{
    public override Type SimulationType => typeof(BatObject);

    public ParticleSystem SwingFX;
    [SerializeField] private EventReference SFX_HitBall;
    [SerializeField] private EventReference SFX_HitSoft;
    [SerializeField] private EventReference SFX_HitTree;

    private static readonly HashSet<TypeIds> hitTreeIds = new HashSet<TypeIds>
    {
        TypeIds.TREE_SPROUT,
        TypeIds.TREE,
        TypeIds.TREE_WITH_FRUITS,
    };
    /// <summary>
    /// TREE_SPROUT and TREE_WITH_FRUITS are also in the tree set, which is checked first, so they
    /// play the tree sound. In effect, the soft sound plays only for TREE_FRUIT and FLOWER.
    /// </summary>
    private static readonly HashSet<TypeIds> hitSoftIds = new HashSet<TypeIds>
    {
        TypeIds.TREE_SPROUT,
        TypeIds.TREE_FRUIT,
        TypeIds.TREE_WITH_FRUITS,
        TypeIds.FLOWER,
    };

    public override void AfterStep()
    {
        base.AfterStep();

        Cleanup();

        var bat = (BatObject)GridObject;
        var hitIntent = bat.FindIssuedIntent<SmackIntent>();
        if (hitIntent != null && CurrentHolder != null)
        {
            SwingFX.transform.SetParent(GridAnchor);
            SwingFX.transform.position = CurrentHolder.transform.position;
            SwingFX.transform.forward = Level.View.GridToWorldDirection(bat.Holder.Direction);
            SwingFX.Play();

            foreach (var target in hitIntent.SmackedObjects)
            {
                // Objects that match no category play nothing; unlike the axe, the bat has no miss
                // sound.
                EventReference? sfx = null;
                if (hitTreeIds.Contains(target.TypeId)) sfx = SFX_HitTree;
                else if (hitSoftIds.Contains(target.TypeId)) sfx = SFX_HitSoft;
                else if (target.TypeId == TypeIds.BALL) sfx = SFX_HitBall;

                if (sfx is EventReference sound)
                {
                    AudioManager.PlaySound(sound, this);
                }
            }
        }
    }

    protected void Cleanup()
    {
        // The effect stays where it is while its current parent is inactive; otherwise it is
        // parented back under the bat.
        if (!SwingFX.transform.parent.gameObject.activeSelf) return;
        SwingFX.transform.parent = transform;
    }

    protected override void Update()
    {
        base.Update();
        var bat = (BatObject)GridObject;
        var smackIntent = bat.FindIssuedIntent<SmackIntent>();
        Animator.TrySetBool(Anim_DidUseMiss, smackIntent != null && !smackIntent.DidSucceed);
    }
}
