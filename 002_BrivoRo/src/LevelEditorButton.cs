/*
 * A button that performs one level editor action on click and drives a hover flag on its animator.
 */
using System;
using UnityEngine;

using BrivoRo.Animo.Unity.UI;

public class LevelEditorButton : AnimoButtonElement
{
    public LevelEditorActions Action;

    public Animator Animator = null;

    [AnimatorParameter]
    public int Anim_IsHovered = 0;

    [AnimatorParameter]
    public int Anim_OnClicked = 0;

    /// <summary>
    /// Only the three listed actions have tooltips; reading the tooltip for any other action
    /// throws.
    /// </summary>
    public override string ToolTip => Action switch
    {
        LevelEditorActions.DeleteSelection => "Remove",
        LevelEditorActions.RotateSelectionClockwise => "Rotate Right",
        LevelEditorActions.RotateSelectionCounterClockwise => "Rotate Left",
        _ => throw new ArgumentOutOfRangeException()
    };

    void Update()
    {
        Animator.TrySetBool(Anim_IsHovered, IsHovered);
    }

    protected override void OnButtonClick()
    {
        LevelEditor.PerformAction(Action);
    }
}
