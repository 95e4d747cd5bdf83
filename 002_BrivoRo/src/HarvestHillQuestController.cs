/*
 * Coordinates two quests on one island that share a single character object: one frees it in the
 * forest, and the other is counted as done once CharacterToUnlock is unlocked. Initialize caches
 * both quest behaviours and the shared character. It then removes that character if the asset is
 * already unlocked, or moves it to the chop quest's position once the freeing quest is complete.
 * AfterStep keeps both behaviours and the cached field pointing at the same surviving object after
 * one of them changes. Update locks each quest while the other runs and removes a leftover
 * character after the unlock.
 */
using System.Collections.Generic;

public class HarvestHillQuestController : QuestIslandController
{
    public ChopAutonimoQuest ChopAutonimoQuest;
    public FreeAutonimoInTheForestQuest FreeAutonimoInTheForestQuest;
    public CharacterAsset CharacterToUnlock;

    FreeAutonimoInTheForestQuestBehaviour _freeAutonimoInTheForestQuestBehaviour;

    ChopAutonimoQuestBehaviour _chopAutonimoQuestBehaviour;

    BrivoRo.Animo.Objects.Character.CharacterObject _actualAutonimo;

    public override void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        base.Initialize(controller, questBehaviours);
        // Both casts use as, so a behaviour of another type gives null; the forest one must be
        // found, since its ActualAutonimo is read right after.
        _freeAutonimoInTheForestQuestBehaviour = GetQuestBehaviour(FreeAutonimoInTheForestQuest.QuestId) as FreeAutonimoInTheForestQuestBehaviour;
        _chopAutonimoQuestBehaviour = GetQuestBehaviour(ChopAutonimoQuest.QuestId) as ChopAutonimoQuestBehaviour;
        _actualAutonimo = _freeAutonimoInTheForestQuestBehaviour.ActualAutonimo;

        bool freeAutonimoQuestHasBeenCompleted = FreeAutonimoInTheForestQuest.HasBeenCompleted;
        // Completion of the chop quest is judged by whether the character asset is unlocked, not
        // by the quest's own state.
        bool chopAutonimosHasBeenCompleted = CharacterToUnlock.IsUnlocked;

        if (chopAutonimosHasBeenCompleted) // hopefully we wont get to that state
        {
            Level.Controller.RemoveObjectFromGridAndLevel(_actualAutonimo);
            return;
        }
        if (!freeAutonimoQuestHasBeenCompleted)
        {
            return;
        }

        // Reached only when the forest quest is done but the character is still locked. The
        // character is placed at the chop quest's free position, converted with ToAnimo and using
        // only its XZ part.
        var destination = ChopAutonimoQuest.FreeAutonimoPos.ToAnimo();
        _actualAutonimo.TryMoveImmediate(destination.XZ);
    }

    public override void AfterStep(Level level)
    {
        base.AfterStep(level);

        // check if some of them was destroyed becasue of dog
        if (_actualAutonimo == _freeAutonimoInTheForestQuestBehaviour.ActualAutonimo && _actualAutonimo == _chopAutonimoQuestBehaviour.ActualAutonimo)
        {
            // Nothing to reconcile while both behaviours still reference the cached object.
            return;
        }
        // The forest behaviour's object wins if it exists and was neither destroyed nor
        // transformed; otherwise the chop behaviour's object is copied back. If both are gone, all
        // three references stay as they were.
        if (_freeAutonimoInTheForestQuestBehaviour.ActualAutonimo is { WasDestroyedOrTransformed: false })
        {
            _chopAutonimoQuestBehaviour.ActualAutonimo = _freeAutonimoInTheForestQuestBehaviour.ActualAutonimo;
            _actualAutonimo = _freeAutonimoInTheForestQuestBehaviour.ActualAutonimo;
        }
        else if (_chopAutonimoQuestBehaviour.ActualAutonimo is { WasDestroyedOrTransformed: false })
        {
            _freeAutonimoInTheForestQuestBehaviour.ActualAutonimo = _chopAutonimoQuestBehaviour.ActualAutonimo;
            _actualAutonimo = _chopAutonimoQuestBehaviour.ActualAutonimo;
        }
    }

    void Update()
    {
        // The selector hands the base class the chop behaviour's character, or null when the
        // behaviour is of another type.
        UpdateCharacterTransition(CharacterToUnlock, ChopAutonimoQuest, it => (it as ChopAutonimoQuestBehaviour)?.ActualAutonimo);

        var freeAutonimoQuestHasBeenCompleted = FreeAutonimoInTheForestQuest.HasBeenCompleted;
        var chopAutonimosHasBeenCompleted = CharacterToUnlock.IsUnlocked;

        // && binds tighter than ||, so the forest quest is locked when it is done but the
        // character is still locked, or whenever the chop quest is in progress. Example: forest
        // done, character unlocked and chop not in progress gives false.
        var lockFreeAutonimoQuest = 
            freeAutonimoQuestHasBeenCompleted 
            && !chopAutonimosHasBeenCompleted 
            || _chopAutonimoQuestBehaviour != null && _chopAutonimoQuestBehaviour.State == QuestStates.InProgress;
        FreeAutonimoInTheForestQuest.Options.UnlockCondition.ManuallyLocked = lockFreeAutonimoQuest;
        
        // The chop quest is locked only while the forest quest is in progress, so each quest is
        // locked while the other runs.
        var lockChopAutonimoQuest = _freeAutonimoInTheForestQuestBehaviour != null && _freeAutonimoInTheForestQuestBehaviour.State == QuestStates.InProgress;
        ChopAutonimoQuest.Options.UnlockCondition.ManuallyLocked = lockChopAutonimoQuest;
        
        // Checked every frame, so a character still present after the unlock is removed as soon as
        // the chop quest is not in progress.
        if (chopAutonimosHasBeenCompleted 
            && _chopAutonimoQuestBehaviour != null 
            && _chopAutonimoQuestBehaviour.State != QuestStates.InProgress 
            && _chopAutonimoQuestBehaviour.ActualAutonimo is { WasDestroyedOrTransformed: false })
        {
            // if quest not completed, but character was unlocked somehow
            Level.Controller.RemoveObjectFromGridAndLevel(_chopAutonimoQuestBehaviour.ActualAutonimo);
        }
    }
}
