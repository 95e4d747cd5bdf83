/*
 * Configures the Autonimo character, the obstacles and tools to restore on reset, and the minimum
 * escape distance, zero by default.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;

public class FreeAutonimoInTheForestQuest : QuestAsset<FreeAutonimoInTheForestQuestBehaviour>
{
    public float RequiredEscapeDistance = 0;

    public GridObjectReference<CharacterObject> SelectedAutonimo;

    public GridObjectReferenceList<GridObject> SelectedObstacles = new();

    public GridObjectReferenceList<GridObject> SelectedTools = new();
}
