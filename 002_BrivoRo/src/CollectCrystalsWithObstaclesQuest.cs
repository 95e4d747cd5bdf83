using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Crystal;

/// <summary>
/// Extension of the vanilla CrystalQuest, now with obstacles and tools.
/// </summary>
public class CollectCrystalsWithObstaclesQuest : QuestAsset<CollectCrystalsWithObstaclesQuestBehaviour>
{
    public int LeewayCrystals;
    public GridObjectReferenceList<CrystalObject> SelectedCrystals = new();
    /// <summary>
    /// Obstacles are rebuilt on reset but play no part in progress or the reset rules.
    /// </summary>
    public GridObjectReferenceList<GridObject> SelectedObstacles = new();
    /// <summary>
    /// If fewer tools than selected could be placed, the quest requires a reset.
    /// </summary>
    public GridObjectReferenceList<GridObject> SelectedTools = new();



    public CollectCrystalsWithObstaclesQuest() { }
}
