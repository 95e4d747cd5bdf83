using System;

/// <summary>
/// A world map hint: its dialogue and island, shown while LockedCharacter is locked and IncompleteQuest is
/// not completed (either may be left empty).
/// </summary>
[Serializable]
public struct HintDialogues
{
    public CharacterAsset LockedCharacter;
    public QuestAsset IncompleteQuest;
    public IslandAsset TargetIsland;
    public Dialogue Dialogue;
}
