/*
 * Animator view of a quest marker. Each frame it mirrors the linked quest's state and number,
 * using Locked and -1 when unlinked, and sets whether a character is being dragged in the level
 * editor. OnCharacterPlaced hands a placed character to the quest.
 */
using System;
using BrivoRo.Animo.Objects.QuestMarker;
using UnityEngine;

public class QuestMarkerBehaviour : GridObjectBehaviour
{
    [AnimatorParameter] public int Anim_IsAnimoPickedUp;
    [AnimatorParameter] public int Anim_State;
    [AnimatorParameter] public int Anim_PrevState;
    [AnimatorParameter] public int Anim_QuestNumber;

    private int _lastState;

    public QuestBehaviour QuestBehaviour;
    public override Type SimulationType => typeof(QuestMarkerObject);

    protected override void Update()
    {
        base.Update();

        Animator.TrySetBool(Anim_IsAnimoPickedUp, LevelEditor.Instance?.Dragger.DraggedObjectBehaviour is CharacterBehaviour);

        var state = (int)(QuestBehaviour == null ? QuestStates.Locked : QuestBehaviour.State);
        var questNumber = QuestBehaviour == null ? -1 : QuestBehaviour.Options.QuestNumber;
        // Anim_PrevState is written only on a change, so it holds the state before the latest
        // transition; _lastState starts at 0.
        if (_lastState != state) Animator.TrySetInteger(Anim_PrevState, _lastState);
        _lastState = state;

        Animator.TrySetInteger(Anim_State, state);
        Animator.TrySetInteger(Anim_QuestNumber, questNumber);
    }

    /// <summary>
    /// Returns null with no quest or a locked one; otherwise it returns the quest and the index
    /// AddCharacter gives.
    /// </summary>
    public (QuestBehaviour, int)? OnCharacterPlaced(CharacterBehaviour characterBehaviour)
    {
        if (QuestBehaviour == null) return null;
        if (QuestBehaviour.State == QuestStates.Locked) return null;
        var markerIndex = QuestBehaviour.AddCharacter(this, characterBehaviour);
        return (QuestBehaviour, markerIndex);
    }
}
