/*
 * Drives a cave island from a torch-lighting quest. On initialize it finds that quest's behaviour
 * and, if the quest's character is already unlocked, removes the selected character object from
 * the level. Each frame, once the quest is completed and its behaviour is not in progress, a
 * SacredHearth is placed on every torch cell without a fire object and the animator progress is
 * set to 1; before that, the animator follows the behaviour's progress, or 0 without a behaviour.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Fire;
using UnityEngine;

public class CaveQuestIslandController : QuestIslandController
{
    public Animator Animator;
    
    [AnimatorParameter(null)]
    public int Anim_questProgress;
    
    public LightTorchesQuest ProgressQuest;
    public CharacterAsset CharacterToUnlock;

    private CharacterObject _actualAutonimo = null;
    private LightTorchesQuestBehaviour _progressQuestBehaviour;

    public override void Initialize(IslandController controller, System.Collections.Generic.List<QuestBehaviour> questBehaviours)
    {
        base.Initialize(controller, questBehaviours);
        // The as-cast yields null for another behaviour type, and the code below treats null as no
        // behaviour.
        _progressQuestBehaviour = GetQuestBehaviour(ProgressQuest.QuestId) as LightTorchesQuestBehaviour;

        if (CharacterToUnlock.IsUnlocked)
        {
            Level.Controller.TryRemoveObjectFromGridAndLevel(ProgressQuest.SelectedAutonimo.InstanceId);
        }
    }

    private void Update()
    {
        UpdateCharacterTransition(CharacterToUnlock, ProgressQuest, it => (it as LightTorchesQuestBehaviour)?.ActualAutonimo);
        
        if (ProgressQuest.HasBeenCompleted && !(_progressQuestBehaviour is { State: QuestStates.InProgress}))
        {
            //Hearth Stuff
            if (_progressQuestBehaviour != null)
            {
                foreach (var torch in _progressQuestBehaviour.ActualTorches)
                {
                    // Torch cells that already hold a fire object are skipped, which keeps hearths
                    // from being added again on every frame.
                    if(Grid.GetObjectAt<FireObject>(torch.Cell) != null) continue;

                    Level.Controller.TryAddItemToGridAndLevel(new ItemVariantId(TypeIds.SacredHearth), torch.Transform);
                }
            }
            
            //Sets the blocked character into their completed form
            Animator.TrySetFloat(Anim_questProgress, 1);
        }
        else
        {
            Animator.TrySetFloat(Anim_questProgress, _progressQuestBehaviour != null ? _progressQuestBehaviour.Progress : 0);
        }
    }
}
