/*
 * Quest-island controller that, until the trash character is unlocked, drives the pet-dog quest's
 * dog toward a trash can prop or that character. Initialize removes the trash can if the character
 * is already unlocked. After each step, once the interrupted quest is completed and not in
 * progress, the dog is forced toward the target. When the dog is next to the can, the can is
 * replaced by the character in husk mode, marked as unlockable.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.DestructibleProp;
using UnityEngine;

public class DogBoneIslandQuestController : QuestIslandController
{
    public GridObjectReference<DestructiblePropObject> TrashCan = default;
    public CharacterAsset TrashCharacter = null;
    public PetDogQuest InterruptedQuest = null;
    public bool HasTargetedDog = false;
    [Range(0, 1)] public float DogZoom = 0;

    public override void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        base.Initialize(controller, questBehaviours);
        var isUnlocked = CommonSaveData.IsCharacterUnlocked(TrashCharacter.Id);
        if(isUnlocked)
            controller.Level.Controller.TryRemoveObjectFromGridAndLevel(TrashCan.InstanceId, true, false);
    }

    public override void AfterStep(Level level)
    {
        base.AfterStep(level);

        var isUnlocked = CommonSaveData.IsCharacterUnlocked(TrashCharacter.Id);
        if (isUnlocked) return;
  
        if (!InterruptedQuest.HasBeenCompleted) return;

        var behaviour = GetQuestBehaviour(InterruptedQuest.QuestId);
        if (behaviour?.State == QuestStates.InProgress) return;
        var petDogQuestBehaviour = GetQuestBehaviour(InterruptedQuest.QuestId) as PetDogQuestBehaviour;
        var dog = petDogQuestBehaviour?.ActualDog;
        if (dog == null || dog.WasDestroyedOrTransformed) return;

        var trash = TrashCan.GetObject(level.Grid);
        var agent = level.Grid.GetCharacter(TrashCharacter.Id);
        // The trash can is the preferred destination; the trash character is used once the can is
        // gone, and with neither, the step does nothing.
        var destination = trash != null ? (GridObject)trash : agent;
        if (destination == null) return;
        
        dog.ForceMove(destination.Cell, true);
        if(level.Controller.GetObjectBehaviour(dog, false) is DogObjectBehaviour dogBehaviour)
        {
            dogBehaviour.ForceNextBark = true;
            // The camera focuses on the dog only the first time, tracked by HasTargetedDog, while
            // the bark is forced on every step that reaches here.
            if (!HasTargetedDog && LevelEditor.Instance != null)
            {
                HasTargetedDog = true;
                dogBehaviour.ForceNextBark = true;
                LevelEditor.Instance.CameraController.Focus(dogBehaviour, DogZoom);
            }
        }

        if (trash != null)
        {
            // A squared distance of 1 means one cell along a single axis, for example (3,4) to
            // (3,5). A diagonal neighbour gives 2 and doesn't count.
            var dist = dog.Cell.DistanceSqrTo(trash.Cell);
            if (dist == 1)
            {
                level.Controller.RemoveObjectFromGridAndLevel(trash, true, false);
                var character = level.Controller.TryAddCharacterToGridAndLevel(TrashCharacter.Id, trash.Transform, false);
                if (character == null) return;
                character.IsInHuskMode = true;
                character.CanBeUnlocked = true;
            }

        }
    }
}
