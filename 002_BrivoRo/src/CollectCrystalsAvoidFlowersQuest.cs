using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Objects.Flower;

/// <summary>
/// Extension of the vanilla CrystalQuest, now with the need to avoid certain flowers.
/// </summary>
public class CollectCrystalsAvoidFlowersQuest : QuestAsset<CollectCrystalsAvoidFlowersQuestBehaviour>
{
    /// <summary>
    /// Number of crystals that may go uncollected. Progress is measured against the total minus
    /// this value.
    /// </summary>
    public int LeewayCrystals;
    public GridObjectReferenceList<CrystalObject> SelectedCrystals = new();
    public GridObjectReferenceList<FlowerObject> SelectedFlowers = new();


    public CollectCrystalsAvoidFlowersQuest() { }
}
