/*
 * Sets the block maker's miss animation flag each frame while it has issued a make-block intent
 * that did not succeed.
 */
using System;
using BrivoRo.Animo.Objects.BlockMaker;

public class BlockMakerObjectBehaviour : HoldableObjectBehaviour
{
    public override Type SimulationType => typeof(BlockMakerObject);

    protected override void Update()
    {
        base.Update();
        var blockMaker = (BlockMakerObject)GridObject;
        var makeBlockIntent = blockMaker.FindIssuedIntent<MakeBlockIntent>();
        Animator.TrySetBool(Anim_DidUseMiss, makeBlockIntent != null && !makeBlockIntent.DidSucceed);
    }
}
