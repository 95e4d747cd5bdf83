/// <summary>
/// Level editor actions; MainCanvas makes one button for each, named after it.
/// </summary>
public enum LevelEditorActions
{
    DeleteSelection,
    RotateSelectionClockwise,
    RotateSelectionCounterClockwise
}
