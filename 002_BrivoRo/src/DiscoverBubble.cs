/*
 * Bubble that follows an unlockable grid object under the pointer and unlocks it when clicked.
 */
using UnityEngine;

public class DiscoverBubble : Bubble
{
    public GridObjectBehaviour TrackedBehaviour;

    [AnimatorParameter]
    public int Anim_IsActive;

    public override void Update()
    {
        base.Update();

        var instance = LevelEditor.Instance;
        if (instance == null) return;

        // While the bubble itself is hovered it keeps its current target, so moving onto the
        // bubble does not retarget it. TrackedBehaviour only changes to behaviours that have an
        // unlock id, so the bubble stays on its last target otherwise.
        var behaviour = IsHovered ? TrackedBehaviour : instance.HoveredBehaviour;
        var id = LevelEditor.GetUnlockId(behaviour);
        if (id.HasValue) TrackedBehaviour = behaviour;

        if (TrackedBehaviour != null)
        {
            transform.position = TrackedBehaviour.BubblePivotAnchor
                ? TrackedBehaviour.BubblePivotAnchor.position
                : TrackedBehaviour.transform.position;
        }

        var dialogue = DialogueManager.Instance.CurrentDialogue;
        // Shown as active only when no dialogue is running and the current candidate still has an
        // unlock id.
        Animator.TrySetBool(Anim_IsActive, !dialogue && id.HasValue);
    }

    protected override bool OnClick()
    {
        if (!TrackedBehaviour) return false;
        LevelEditor.UnlockItem(TrackedBehaviour);
        return true;
    }
}
