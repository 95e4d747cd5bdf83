/*
 * Runs the lava quest island. After normal quest setup, it registers a locked character tied to a
 * crystal quest and a grid reference, then asks the base class each frame whether that character's
 * transition has finished. Once it gets the husk back, OnEnd plays a scripted ending with
 * navigation disabled: the completion animation, a first success dialogue, removal of every other
 * character, the unlock sequence, a lava state change and a second dialogue. Finally it opens the
 * world map and reloads this island.
 */
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

public class LavaQuestIslandController : QuestIslandController
{
    public GridObjectReference<CharacterObject> AutonimoToDestroy;
    public CollectCrystalsWithObstaclesQuest CrystalQuest = null;
    public CharacterAsset CharacterToUnlock = null;
    
    public Dialogue SuccessDialogue1 = null;
    public Dialogue SuccessDialogue2 = null;
    public Dialogue ReEnterDialogue = null;

    public Animator Animator = null;
    [AnimatorParameter] public int Anim_LavaState;
    [AnimatorParameter] public int Anim_OnQuestComplete;
    
    public bool HasStartedEnd;

    public override void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        base.Initialize(controller, questBehaviours);
        
        InitializedLockedAutonimo(CharacterToUnlock, CrystalQuest, AutonimoGetter);
        HasStartedEnd = false;
        Animator.TrySetInteger(Anim_LavaState, 0);
    }

    /// <summary>
    /// The quest argument is unused; the reference is resolved against the current level grid.
    /// </summary>
    CharacterObject AutonimoGetter(QuestBehaviour questBehaviour)
    {
        return AutonimoToDestroy.GetObject(Level.Grid);
    }

    void Update()
    {
        // HasStartedEnd stops a second OnEnd from starting while the first is still awaiting.
        if (HasStartedEnd)
            return;
        
        if(CharacterToUnlock.IsUnlocked)
            return;
        
        // A null result means the transition has not ended yet.
        var ended = UpdateCharacterTransition(CharacterToUnlock, CrystalQuest, AutonimoGetter);
        if(ended == null)
            return;

        OnEnd(ended);
    }

    /// <summary>
    /// An async void sequence: each loop waits one frame at a time through UnityYieldAwaitable
    /// until its condition clears, and the finally block restores UI state whether the sequence
    /// completes or throws.
    /// </summary>
    async void OnEnd(CharacterObject husk)
    {
        var ui = UIState.Instance;
        try
        {
            ui.IsNavigationEnabled = false;
            
            // Set inside the try before the first await, so Update stops calling OnEnd from the
            // next frame on.
            HasStartedEnd = true;
            Animator.TrySetTrigger(Anim_OnQuestComplete);
            
            DialogueManager.Instance.TriggerDialogue(SuccessDialogue1, true);
            while (DialogueManager.Instance.CurrentDialogue != null)
                await new UnityYieldAwaitable(this);
            
            // ToList copies the characters so that removing them does not change the collection
            // being iterated.
            foreach (var character in Level.Grid.Characters.ToList())
            {
                if(character != husk)
                    Level.Controller.RemoveObjectFromGridAndLevel(character, true, true);
            }
            
            var editor = LevelEditor.Instance;
            editor.StartUnlockingSequence(CharacterToUnlock.Id);
            
            while (DialogueManager.Instance.CurrentDialogue != null || AnimoUI.Instance.IsPanelOpen || editor.IsUnlockingAnimo)
                await new UnityYieldAwaitable(this);
            
            Animator.TrySetInteger(Anim_LavaState, 1);
            DialogueManager.Instance.TriggerDialogue(SuccessDialogue2, true);
            while (DialogueManager.Instance.CurrentDialogue != null || AnimoUI.Instance.IsPanelOpen || editor.IsUnlockingAnimo)
                await new UnityYieldAwaitable(this);
            
            LevelManager.Instance.OpenWorldMap();

            while (LevelManager.Instance.Mode != LevelManagerModes.WorldMap)
                await new UnityYieldAwaitable(this);
            
            
            // Reloads the same island asset from the overworld once the world map mode is active.
            LevelManager.Instance.Overworld.LoadIsland(IslandController.IslandAsset);
            
        }
        finally
        {
            ui.ResetState();
        }
    }

}
