using System.Linq;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

public class SnowQuestIslandController : QuestIslandController
{
    public DefeatSnowpalQuest DefeatSnowpalQuest;
    public CharacterAsset CharacterToUnlock;
    public int PostUnlockVariantId;

    public override void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        base.Initialize(controller, questBehaviours);

        // If the character is already unlocked, remove the selected snowpal and switch it to its post-unlock variant.
        if (CharacterToUnlock.IsUnlocked)
        {
            // Only the first selected snowpal is treated as the one tied to the unlock.
            Level.Controller.TryRemoveObjectFromGridAndLevel(DefeatSnowpalQuest.SelectedSnowpals.List[0].InstanceId);

            // Changing the variant on the original grid object means later loads of this island
            // spawn the post-unlock form.
            var snowpalObject = DefeatSnowpalQuest.SelectedSnowpals.List[0].GetObject(IslandController.IslandAsset.OriginalGrid);
            snowpalObject.VariantId = PostUnlockVariantId;
        }
    }

    public override void BeforeStep(Level level)
    {
        base.BeforeStep(level);

        // Reset hits each frame if it hasn't been unlocked the character unlock state yet
        if (CharacterToUnlock.IsUnlocked)
            return;

        var questBehaviour = GetQuestBehaviour(DefeatSnowpalQuest.QuestId) as DefeatSnowpalQuestBehaviour;
        // Skips when the behaviour is missing or its state is null.
        if (questBehaviour?.State is not { })
            return;

        foreach (var snowpal in questBehaviour.ActualSnowpals)
            snowpal.HitCount = 0;
    }

    public override void AfterStep(Level level)
    {
        base.AfterStep(level);

        // If already unlocked, make sure quest is no longer locked
        if (CharacterToUnlock.IsUnlocked)
        {
            DefeatSnowpalQuest.Options.UnlockCondition.ClearManualLock(DefeatSnowpalQuest.QuestId);
            var snowpalObject = DefeatSnowpalQuest.SelectedSnowpals.List[0].GetObject(IslandController.IslandAsset.OriginalGrid);
            snowpalObject.VariantId = PostUnlockVariantId;
            return;
        }

        // If the quest isn't completed, make sure the quest is no longer manually locked
        if (!DefeatSnowpalQuest.HasBeenCompleted)
        {
            DefeatSnowpalQuest.Options.UnlockCondition.ClearManualLock(DefeatSnowpalQuest.QuestId);
            return;
        }

        // If there's a special character, the quest is already setup, re-lock the quest
        var characterToUnlock = Grid.GetCharacter(CharacterToUnlock.Id);
        if (characterToUnlock != null)
        {
            DefeatSnowpalQuest.Options.UnlockCondition.ResetManualLock(DefeatSnowpalQuest.QuestId);
            return;
        }

        var questBehaviour = GetQuestBehaviour(DefeatSnowpalQuest.QuestId) as DefeatSnowpalQuestBehaviour;
        GridObject heldSnowpal = questBehaviour?.ActualSnowpals.FirstOrDefault();
        if (heldSnowpal == null || heldSnowpal.WasDestroyedOrTransformed)
            heldSnowpal = questBehaviour?.CreatedLargeSnowBalls.FirstOrDefault();

        GridTransform position;
        if (heldSnowpal == null || heldSnowpal.WasDestroyedOrTransformed)
        {
            // Find the surface transform of the created object
            using var pooledList = PooledList<Vec2Int>.Acquire(out var list);
            GridUtils.GetAdjacentPositionsForObject(Level.Grid,
                                                        questBehaviour.Markers[0].GridObject.Position,
                                                        adjacentCount: 1,
                                                        BrivoRo.Animo.Constants.TypeIds.I_Basic,
                                                        list);

            // With no free adjacent cell the character cannot be placed this step; the next
            // AfterStep tries again.
            if (list.Count == 0)
                return;
            
            position = GridUtils.ToSurfaceTransform(list[0], Grid);

            var snowpal = DefeatSnowpalQuest.SelectedSnowpals.List[0].GetObject(IslandController.IslandAsset.OriginalGrid);
            snowpal.VariantId = PostUnlockVariantId;
        }
        else
        {
            // The transform is read after destroying, and the character is then placed where the
            // snowpal was.
            heldSnowpal.DestroyImmediate();
            position = heldSnowpal.Transform;
        }

        Level.Controller.TryAddCharacterToGridAndLevel(CharacterToUnlock.Id, position);
    }
}
