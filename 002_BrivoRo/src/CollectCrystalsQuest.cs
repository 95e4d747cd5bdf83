/*
 * Settings read by CrystalQuestBehaviour: target crystals, how many may stay uncollected, and
 * whether failing deletes them.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Crystal;

/// <summary>
/// Collect crystals quest.
/// </summary>
public class CollectCrystalsQuest : QuestAsset<CrystalQuestBehaviour>
{
    public int LeewayCrystals;
    public bool
        DeleteCrystalsUponFail;
    public GridObjectReferenceList<CrystalObject> SelectedCrystals = new();
}
