/*
 * Counts hits on snowpals after each step and completes the quest once enough are counted.
 * OnInitialize binds the selected snowpal references to live objects. OnReset destroys those
 * snowpals and any tracked large snowballs, then rebuilds the snowpals from the island's original
 * grid. OnAfterStep adds each character's snowpal-hurt intents to NumHit and records large
 * snowballs created in a step where that character also destroyed one. RequiresQuestReset asks for
 * a rebuild when every character is helpless or a snowpal could not be placed.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.SnowPal;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Objects.LargeSnowball;

public class DefeatSnowpalQuestBehaviour : QuestBehaviour<DefeatSnowpalQuest>
{
    public readonly List<SnowPalObject> ActualSnowpals = new();
    /// <summary>
    /// Large snowballs spawned during play, kept so OnReset can remove them; filled only in steps
    /// where the same character also destroyed a large snowball.
    /// </summary>
    public readonly List<LargeSnowballObject> CreatedLargeSnowBalls = new();

    public int NumHit { get; private set; }

    protected override float CalculateProgress()
    {
        // Three hits are needed per snowpal: with SnowpalsToDefeat 3 the target is 9 hits, so 6
        // hits give about 0.67.
        return (float)NumHit / (QuestAsset.SnowpalsToDefeat * 3);
    }

    public override void OnInitialize()
    {
        base.OnInitialize();

        QuestAsset.SelectedSnowpals.GetObjects(Grid, ActualSnowpals);
    }

    public override void OnReset()
    {
        NumHit = 0;

        foreach (var snowpal in ActualSnowpals)
        {
            if (snowpal is null) continue;

            if (snowpal.WasDestroyedOrTransformed) continue;
            snowpal.DestroyImmediate();
        }
        ActualSnowpals.Clear();

        using (PooledList<SnowPalObject>.Acquire(out var originalSnowpals))
        {
            // Copies are read from the original grid rather than the live one, so the variant and
            // inert flag come from the starting layout, not from the state left by play.
            QuestAsset.SelectedSnowpals.GetObjects(Island.OriginalGrid, originalSnowpals);

            foreach (var originalSnowpal in originalSnowpals)
            {
                var actualSnowpal = new SnowPalObject
                {
                    VariantId = originalSnowpal.VariantId,
                    IsInert = originalSnowpal.IsInert
                };

                if (Grid.PlaceOnImmediate(actualSnowpal, originalSnowpal.Transform))
                {
                    ActualSnowpals.Add(actualSnowpal);
                    continue;
                }

                // If placing at the original transform fails, overlaps around the original cell
                // are cleared and placement is tried once more; a snowpal that still fails is
                // dropped, which leaves ActualSnowpals short and makes RequiresQuestReset return
                // true.
                if (!TryFixOverlaps(actualSnowpal, originalSnowpal.Cell)) continue;
                if (!Grid.PlaceOnImmediate(actualSnowpal, originalSnowpal.Transform)) continue;
                ActualSnowpals.Add(actualSnowpal);
            }

            foreach (var largeSnowball in CreatedLargeSnowBalls)
            {
                if (largeSnowball is null) continue;

                if (largeSnowball.WasDestroyedOrTransformed) continue;
                largeSnowball.DestroyImmediate();
            }

            CreatedLargeSnowBalls.Clear();
        }
    }

    public override void OnAfterStep()
    {
        base.OnAfterStep();

        if (State != QuestStates.InProgress) return;

        // Set only when a character destroys a large snowball, so Complete may receive null.
        CharacterBehaviour completingCharacter = null;

        using (PooledList<OnSnowPalHurtIntent>.Acquire(out var intents))
        {
            foreach (var character in Characters)
            {
                if (character == null) continue;
                var characterObject = character.Character;
                if (characterObject.Grid is null) continue;

                var characterGrid = characterObject.Grid;

                intents.Clear();
                characterObject.FindCausedIntents(characterGrid, false, intents);
                if (intents.Count <= 0) continue;

                // The count is not filtered against ActualSnowpals.
                NumHit += intents.Count;

                var isLargeSnowBallDestroyed = false;
                using (PooledList<OnDestroyedIntent>.Acquire(out var destroyedIntents))
                {
                    characterObject.FindCausedIntents(characterGrid, false, destroyedIntents);
                    foreach (var destroyedIntent in destroyedIntents)
                    {
                        if (destroyedIntent is not { Source.TypeId: Constants.TypeIds.LARGE_SNOWBALL })
                            continue;
                        isLargeSnowBallDestroyed = true;
                        completingCharacter = character;
                    }

                    if (isLargeSnowBallDestroyed == false) continue;

                    using (PooledList<OnCreatedIntent>.Acquire(out var createdIntents))
                    {
                        characterObject.FindCausedIntents(characterGrid, false, createdIntents);
                        foreach (var createdIntent in createdIntents)
                        {
                            if (createdIntent is not { Source.TypeId: Constants.TypeIds.LARGE_SNOWBALL })
                                continue;
                            CreatedLargeSnowBalls.Add((LargeSnowballObject)createdIntent.Source);
                        }
                    }
                }
            }

            // Checked once after all characters are counted, so several hits in one step can push
            // Progress past one.
            if (MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1f))
            {
                Complete(completingCharacter);
            }
        }
    }

    public override bool RequiresQuestReset()
    {
        // A null character or one with a null Character does not count as helpless, because the
        // test compares with true.
        if (Characters.TrueForAll(it => it?.Character?.IsHelpless == true))
        {
            return true;
        }

        // A shorter live list means OnReset failed to place at least one selected snowpal.
        if (ActualSnowpals.Count < QuestAsset.SelectedSnowpals.List.Count)
        {
            return true;
        }

        return false;
    }
}
