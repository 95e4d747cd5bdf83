/*
 * Base component for quest logic on a single island. Initialize stores the IslandController and
 * initializes each quest behaviour given to it against that controller's level. Grid and Level are
 * read through the stored controller, so they only work after Initialize. BeforeStep and AfterStep
 * are empty hooks for subclasses. The protected helpers deal with an autonimo that a quest must
 * unlock: one swaps the pre-unlock quest's autonimo for the unlocked character, and the other
 * removes that quest's autonimo once the character is already unlocked.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;
using UnityEngine;

public class QuestIslandController : MonoBehaviour
{
    public IslandController IslandController;

    public VoxelGrid Grid => Level.Grid;
    public Level Level => IslandController.Level;

    public virtual void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        IslandController = controller;
        foreach (var behaviour in questBehaviours)
            behaviour.Initialize(controller, controller.Level);
    }

    public QuestBehaviour GetQuestBehaviour(string id) => IslandController.GetQuestBehaviour(id);

    public virtual void BeforeStep(Level level)
    {
    }

    public virtual void AfterStep(Level level)
    {
    }

    /// <summary>
    /// Returns null when the character is already unlocked. If the character is already on the
    /// grid, returns it. Otherwise it works only while the level is playing and the unlock quest is
    /// not in progress. When the quest's autonimo is still in husk mode and not defeated, it is
    /// replaced on the grid by the character to unlock, also put in husk mode.
    /// </summary>
    protected CharacterObject UpdateCharacterTransition(
        CharacterAsset characterToUnlock,
        QuestAsset unlockQuest,
        Func<QuestBehaviour, CharacterObject> autonimoGetter)
    {
        if (characterToUnlock.IsUnlocked)
            return null;

        var unlockedCharacter = Level.Grid.GetCharacter(characterToUnlock.Id);
        if (unlockedCharacter != null)
            return unlockedCharacter;

        // Allow re-initialization of autonimo when returning to this island after discovery
        if (!Level.IsPlaying)
            return null;

        var preUnlockAutonimoQuest = GetQuestBehaviour(unlockQuest.QuestId);
        if (preUnlockAutonimoQuest == null || preUnlockAutonimoQuest.State == QuestStates.InProgress)
            return null;

        var preUnlockAutonimo = autonimoGetter(preUnlockAutonimoQuest);
        var levelController = IslandController.Level.Controller;

        if (preUnlockAutonimo == null || preUnlockAutonimo.WasDestroyedOrTransformed)
            return null;

        // Saved before the old behaviour is removed below, because the new character is placed at
        // this transform.
        GridTransform? surfaceTransform = preUnlockAutonimo.Transform;
        var preUnlockCharacterBehaviour = levelController.GetCharacterBehaviour(preUnlockAutonimo);

        if (preUnlockCharacterBehaviour == null)
            return null;

        // Set before any Defeat call below and before the behaviour can be removed.
        preUnlockCharacterBehaviour.DestroyOnDefeat = false;

        // If it's no longer in husk mode, it had its transformation reset
        if (!preUnlockCharacterBehaviour.IsInHuskMode || preUnlockCharacterBehaviour.IsInDefeat)
        {
            // If we've not yet done the unlock quest autonimo, and it wasn't just defeat, do the unlock quest autonimo
            if (preUnlockAutonimoQuest.State != QuestStates.InProgress && unlockQuest.HasBeenCompleted && !preUnlockCharacterBehaviour.IsInDefeat)
                preUnlockCharacterBehaviour.Defeat();

            return null;
        }

        // Else, replace the pre-unlock autonimo with an unlocked husk
        levelController.RemoveObjectFromGridAndLevel(preUnlockCharacterBehaviour);
        // If adding fails, the old autonimo has already been removed and null is returned.
        var characterBehaviour = levelController.TryAddCharacterToGridAndLevel(characterToUnlock.Id, surfaceTransform.Value);
        if (characterBehaviour == null)
            return null;

        characterBehaviour.IsInHuskMode = true;
        return characterBehaviour.Character;
    }

    /// <summary>
    /// Acts only when the character is already unlocked and the unlock quest's behaviour exists and
    /// is not in progress. In that case the autonimo returned by the getter is removed from the
    /// grid and level.
    /// </summary>
    protected void InitializedLockedAutonimo(
        CharacterAsset characterToUnlock,
        QuestAsset unlockQuest,
        Func<QuestBehaviour, CharacterObject> autonimoGetter)
    {
        if (characterToUnlock.IsUnlocked)
        {
            var unlockAutonimoQuest = GetQuestBehaviour(unlockQuest.QuestId);
            if (unlockAutonimoQuest != null && unlockAutonimoQuest.State != QuestStates.InProgress)
            {
                var unlockAutonimo = autonimoGetter(unlockAutonimoQuest);
                var levelController = IslandController.Level.Controller;

                var characterBehaviour = levelController.GetCharacterBehaviour(unlockAutonimo);
                levelController.RemoveObjectFromGridAndLevel(characterBehaviour);
            }
        }
    }
}
