using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Torch;

//In this quest, you need to light the torch, in a hazardous area. The Character must survive till the end.
public class LightTorchesQuest : QuestAsset<LightTorchesQuestBehaviour>
{
    /// <summary>
    /// Template reference only; the behaviour places a fresh copy of this character on each reset.
    /// </summary>
    public GridObjectReference<CharacterObject> SelectedAutonimo;
    public GridObjectReferenceList<TorchObject> SelectedTorches = new();
    /// <summary>
    /// Any grid object type may be selected as a tool; on reset each is recreated through its own
    /// Info.
    /// </summary>
    public GridObjectReferenceList<GridObject> SelectedTools = new();
}
