/*
 * Quest data naming the large snowballs to use and how many snow pals are required.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.LargeSnowball;

public class BuildSnowpalQuest : QuestAsset<BuildSnowpalQuestBehaviour>
{
    public GridObjectReferenceList<LargeSnowballObject> SelectedLargeSnowBalls = new();
    public int RequiredToBuild = 3;
}
