/*
 * Counts successful pets of one dog and completes the quest when the count reaches the required
 * number. OnInitialize takes the dog from the live grid. OnReset zeroes the count and replaces
 * that dog with a fresh copy built from the original grid. OnAfterStep then matches each
 * character's PetDogIntent against that copy.
 */
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Tools;

public class PetDogQuestBehaviour : QuestBehaviour<PetDogQuest>
{
    public DogObject ActualDog { get; private set; }

    public int NumPetsExecuted { get; private set; } = 0;

    protected override float CalculateProgress()
    {
        // Example: with 4 pets required, 3 successful pets give 0.75.
        return (float)NumPetsExecuted / QuestAsset.NumPetsRequired;
    }

    public override void OnInitialize()
    {
        base.OnInitialize();

        // In play mode and editor preview, initialize the level with the actual quest objects
        ActualDog = QuestAsset.SelectedDog.GetObject(Grid);
    }

    public override void OnReset()
    {
        NumPetsExecuted = 0;
        // The Dog is always created fresh from the QuestAsset each time the quest resets.
        if (ActualDog is not null && !ActualDog.WasDestroyedOrTransformed)
            ActualDog.DestroyImmediate();
        
        ActualDog = null;
        
        // The copy is built from the dog on Island.OriginalGrid, and only its VariantId is carried
        // over.
        var dog = QuestAsset.SelectedDog.GetObject(Island.OriginalGrid);
        var actualDog = new DogObject()
        {
            VariantId = dog.VariantId
        };
        // Placement is retried once after TryFixOverlaps; if both attempts fail, ActualDog stays
        // null and RequiresQuestReset returns true.
        if (Grid.PlaceOnImmediate(actualDog, dog.Transform) ||
            TryFixOverlaps(actualDog, dog.Cell) &&
            Grid.PlaceOnImmediate(actualDog, dog.Transform))
        {
            ActualDog = actualDog;
        }
    }

    public override void OnAfterStep()
    {
        base.OnAfterStep();

        if (State != QuestStates.InProgress) return;

        CharacterBehaviour? completer = null;
        foreach (var character in Characters)
        {
            if (character == null) continue;

            var characterObject = character.Character;
            if (characterObject.Grid is not { } grid)
                continue;
            
            var intent = characterObject.FindCausedIntent<PetDogIntent>(grid);
            // Only successful pets of the tracked dog count, and pets of any other dog are
            // ignored.
            if (intent is not { DidSucceed: true } || intent.Source != ActualDog)
                continue;
            
            // Each character adds at most one pet per step, since only one caused intent is looked
            // up; the last matching character becomes the completer.
            NumPetsExecuted++;
            completer = character;
        }

        // The approximate comparison keeps float rounding in the division from leaving progress
        // just below 1.
        if (Progress.IsGreaterThanOrApproxEqualTo(1))
            Complete(completer);
    }

    public override bool RequiresQuestReset()
    {
        // Reset conditions:
        // - All the characters in the quest are helpless
        if (Characters.TrueForAll(it => it?.Character is { IsHelpless: true }))
            return true;

        // - The Dog doesn't exist or has been destroyed
        if (ActualDog is null || ActualDog.WasDestroyedOrTransformed)
            return true;

        return false;
    }
}
