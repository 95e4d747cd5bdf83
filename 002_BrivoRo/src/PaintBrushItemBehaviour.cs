/*
 * Holdable paint brush view whose color picks its simulation object type, and whose miss animation
 * follows the brush's most recent use.
 */
using System;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.PaintBrush;

public class PaintBrushItemBehaviour : HoldableObjectBehaviour
{
    public PaintColor PaintColor;

    /// <summary>
    /// Only Blue and Red have a simulation type; any other color throws when this is read.
    /// </summary>
    public override Type SimulationType => PaintColor switch
    {
        PaintColor.Blue => typeof(BluePaintBrushObject),
        PaintColor.Red => typeof(RedPaintBrushObject),
        _ => throw new ArgumentOutOfRangeException()
    };

    protected override void Update()
    {
        base.Update();

        Animator.TrySetBool(Anim_DidUseMiss,
            GridObject.UsedIntent is UseIntent
            {
                DidSucceed: false, IntentState: Intent.States.Success
            });
    }
}
