/*
 * Settings for planting flower seeds: the selected seeds and how many must be planted, three by
 * default.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.FlowerSeed;

public class PlantAnyFlowerSeedsQuest : QuestAsset<PlantAnyFlowerSeedsQuestBehaviour>
{
    public GridObjectReferenceList<FlowerSeedObject> SelectedFlowerSeeds = new();
    public int NumFlowerSeedsToPlant = 3;
}
