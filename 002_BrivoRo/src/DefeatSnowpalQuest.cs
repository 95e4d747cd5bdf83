/*
 * Holds the chosen snowpal references and the defeat target, default three.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.SnowPal;


public class DefeatSnowpalQuest : QuestAsset<DefeatSnowpalQuestBehaviour>
{
    public GridObjectReferenceList<SnowPalObject> SelectedSnowpals = new();

    public int SnowpalsToDefeat = 3;
}
