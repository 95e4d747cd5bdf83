/*
 * Quest data referencing one selected character object, a list of tool objects and a grid
 * position.
 */
using BrivoRo.Animo;
using UnityEngine;

public class ChopAutonimoQuest : QuestAsset<ChopAutonimoQuestBehaviour>
{
    public GridObjectReference<BrivoRo.Animo.Objects.Character.CharacterObject> SelectedAutonimo;
    public GridObjectReferenceList<GridObject> SelectedTools = new();
    [GridPosition]
    public Vector3Int FreeAutonimoPos;
}
