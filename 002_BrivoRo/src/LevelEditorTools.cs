/// <summary>
/// Editor tools; None is 0, so MainCanvas's tool buttons count from 1.
/// </summary>
public enum LevelEditorTools
{
    None,
    Select,
    Terrain,
    Item,
    Character
}
