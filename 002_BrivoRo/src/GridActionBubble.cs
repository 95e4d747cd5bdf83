/*
 * A bubble that follows the level editor's selected grid object, at its pivot anchor when it has
 * one, and drives the animator's active flag.
 */
using UnityEngine;

public class GridActionBubble : Bubble
{
    [AnimatorParameter]
    public int Anim_IsActive = 0;

    public GridObjectBehaviour TrackedBehaviour;

    public override void Update()
    {
        base.Update();

        var levelEditor = LevelEditor.Instance;
        if (levelEditor == null)
            return;

        TrackedBehaviour = levelEditor.GridSelection.CurrentBehaviour;

        // Active only when something is selected, the editor allows editing it, and no drag is in
        // progress.
        var manualIsActive = TrackedBehaviour != null && levelEditor.CanEdit(TrackedBehaviour) && !levelEditor.Dragger.IsDragging;
        if (TrackedBehaviour)
        {
            transform.position = TrackedBehaviour.BubblePivotAnchor
                            ? TrackedBehaviour.BubblePivotAnchor.position
                            : TrackedBehaviour.transform.position;
        }

        Animator.TrySetBool(Anim_IsActive, manualIsActive);
    }

    /// <summary>
    /// Every click on the bubble reports false.
    /// </summary>
    protected override bool OnClick() => false;
}
