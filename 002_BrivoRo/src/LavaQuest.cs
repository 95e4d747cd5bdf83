/*
 * Quest settings for the crystal-collecting quest. It holds the crystals, axes and block makers
 * chosen on the grid, plus a leeway that lowers how many crystals must be collected.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.BlockMaker;
using BrivoRo.Animo.Objects.Crystal;

public class LavaQuest : QuestAsset<LavaQuestBehaviour>
{
    public int LeewayCrystals = 0;
    public GridObjectReferenceList<CrystalObject> SelectedCrystals = new();
    public GridObjectReferenceList<AxeObject> SelectedAxes = new();
    public GridObjectReferenceList<BlockMakerObject> SelectedBlockMakers = new();
}
