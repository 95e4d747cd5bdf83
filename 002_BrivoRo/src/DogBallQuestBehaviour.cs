/*
 * Counts successful throws or kicks of the live ball and completes the quest when the count
 * reaches the required number. OnInitialize binds the dog and ball references to live objects.
 * OnReset destroys both and rebuilds them from the island's original grid. OnAfterStep checks each
 * character's throw and kick intents. RequiresQuestReset asks for a rebuild if either object is
 * missing, destroyed or transformed, or if all characters are helpless.
 */
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Tools;

public class DogBallQuestBehaviour : QuestBehaviour<DogBallQuest>
{
    public DogObject ActualDog { get; private set; }

    public BallObject ActualBall { get; private set; }

    public int NumInteractionsPerformed { get; private set; }

    protected override float CalculateProgress()
    {
        // With 3 interactions required, 2 performed gives about 0.67; a value of one or more
        // completes the quest.
        return (float)NumInteractionsPerformed / QuestAsset.NumInteractionsRequired;
    }

    public override void OnInitialize()
    {
        base.OnInitialize();

        ActualDog = QuestAsset.SelectedDog.GetObject(Grid);
        ActualBall = QuestAsset.SelectedBall.GetObject(Grid);
    }

    public override void OnReset()
    {
        NumInteractionsPerformed = 0;

        if (ActualDog is { WasDestroyedOrTransformed: false })
        {
            ActualDog.DestroyImmediate();
        }

        ActualDog = null;

        {
            var originalDog = QuestAsset.SelectedDog.GetObject(Island.OriginalGrid);

            var dogObject = new DogObject
            {
                VariantId = originalDog.VariantId,
            };

            // This is evaluated as: place, or else fix overlaps at the original cell and place
            // again; if both fail, ActualDog stays null and RequiresQuestReset then returns true.
            if (Grid.PlaceOnImmediate(dogObject, originalDog.Transform) ||
                TryFixOverlaps(dogObject, originalDog.Cell) && Grid.PlaceOnImmediate(dogObject, originalDog.Transform))
            {
                ActualDog = dogObject;
            }
        }

        if (ActualBall is { WasDestroyedOrTransformed: false })
        {
            ActualBall.DestroyImmediate();
        }

        ActualBall = null;

        {
            var originalBall = QuestAsset.SelectedBall.GetObject(Island.OriginalGrid);

            var ballObject = new BallObject
            {
                VariantId = originalBall.VariantId,
            };

            if (Grid.PlaceOnImmediate(ballObject, originalBall.Transform) ||
                TryFixOverlaps(ballObject, originalBall.Cell) && Grid.PlaceOnImmediate(ballObject, originalBall.Transform))
            {
                ActualBall = ballObject;
            }
        }
    }

    public override void OnAfterStep()
    {
        base.OnAfterStep();

        if (State != QuestStates.InProgress) return;

        // Ends up as the last character in iteration order that hit the ball this step, or null.
        CharacterBehaviour completingCharacter = null;

        foreach (var character in Characters)
        {
            if (character == null) continue;
            var characterObject = character.Character;
            if (characterObject.Grid is null) continue;

            var characterGrid = characterObject.Grid;

            var throwIntent = characterObject.FindCausedIntent<ThrowBallIntent>(characterGrid);
            var kickIntent = characterObject.FindCausedIntent<KickBallIntent>(characterGrid);

            // Only intents whose source is the current ActualBall count, and a character adds at
            // most one per step even if it both threw and kicked.
            if (throwIntent is not null && throwIntent.DidSucceed && throwIntent.Source == ActualBall ||
                kickIntent is not null && kickIntent.DidSucceed && kickIntent.Source == ActualBall)
            {
                NumInteractionsPerformed++;
                completingCharacter = character;
            }
        }

        if (MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1f))
        {
            Complete(completingCharacter);
        }
    }

    public override bool RequiresQuestReset()
    {
        if (Characters.TrueForAll(it => it?.Character?.IsHelpless == true))
        {
            return true;
        }

        var dog = ActualDog;
        if (dog is null || dog.WasDestroyedOrTransformed) return true;

        var ball = ActualBall;
        if (ball is null || ball.WasDestroyedOrTransformed) return true;

        return false;
    }
}
