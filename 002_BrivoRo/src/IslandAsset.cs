/*
 * Holds the authored settings for one island as a ScriptableObject: display text, audio flags,
 * prefab and dialogue references, unlock data, spawn positions, quests and animation test scripts.
 * GetOrCreateLevel looks up the island's level by SaveId and stores a new level built from the
 * authored grid when none exists or overwriting is forced. OnValidate keeps SaveId equal to the
 * asset name and converts name-based character test ids to numbers. The serializable classes below
 * describe character test commands, dog and snowpal command lists and per-character husk settings.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using BrivoRo.Animo;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Animo/Island")]
public class IslandAsset : ScriptableObject
{
    [Header("Settings")]
    public string DisplayName;
    public string DescriptionBlurb;

    [FormerlySerializedAs("LevelType")]
    public IslandTypes IslandType = IslandTypes.QuestIsland;

    [SerializeField]
    public Sprite DisplaySprite;

    /// <summary>
    /// Overwritten with the asset name on each OnValidate, so renaming the asset changes the key
    /// its saved level is looked up under.
    /// </summary>
    [ReadOnly]
    public string SaveId;

    public bool ShowInInfoPanel = true;
    public JsonGridData JsonGridData;
    public int AnimationId;

    [Header("Audio")]
    public bool HasAmbiance = true;
    public bool HasMusic = true;

    [Header("Asset References")]
    [FormerlySerializedAs("EnvironmentController")]
    public IslandController EnvironmentPrefab;
    public Material SharedBlockMaterial;
    public Dialogue IntroDialogue;
    public Dialogue EndDiscoveryDialogue;
    public FmodEventParam AmbianceParameter;
    public EventReference Music;

    [Header("Unlock")]
    public StoryState UnlockStoryState;
    public bool UsableInDemo;

    /// <summary>
    /// GetOrCreateLevel stores the result of Copy() on this grid, not the grid itself.
    /// </summary>
    public VoxelGrid OriginalGrid => JsonGridData.Grid;

    [GridPosition]
    public Vector3Int AnimoSpawnPosition;
    [GridPosition]
    public List<Vector3Int> ItemSpawnPositions = new List<Vector3Int>();
    public FolderReference QuestFolder;

    public AnimationTestData AnimationTest = new AnimationTestData();

    public List<CharacterHuskState> HuskStates = new List<CharacterHuskState>();
    public GridObjectReferenceList<GridObject> PreferredKeyItems = new GridObjectReferenceList<GridObject>();

    public List<VariantUnlockInfo> UnlockableVariants = new List<VariantUnlockInfo>();
    public QuestAsset[] QuestAssets = {};

    public LevelData GetOrCreateLevel(bool forceOverwrite = false)
    {
        AnimoDatabase db = AnimoSystem.Database;
        LevelData level = db.Levels.Get(SaveId);
        // An existing level is returned unchanged unless forceOverwrite is set; with it, whatever
        // is saved under this id is replaced.
        if (level != null && !forceOverwrite)
        {
            return level;
        }
        // The new level needs no characters to end and has no step limit.
        level = new LevelData() { Id = SaveId, SavedGrid = OriginalGrid.Copy(), EndConditions = { NeedsCharacters = false, StepLimit = null } };
        db.Levels.Update(level);
        return level;
    }

    void OnValidate()
    {
        SaveId = name;
        // Only character test instructions are converted here; husk states keep whatever ids they
        // have.
        foreach (CharacterTestInstruction instruction in AnimationTest.AnimoTests)
            instruction.UpdateId();
    }
}
[Serializable]
public class AnimationTestData
{
    /// <summary>
    /// Range only limits the value to 1 through 99 in the inspector.
    /// </summary>
    [Tooltip("The turn after which the test will loop.")]
    [Range(1, 99)]
    public int Duration = 1;

    [Tooltip("List of Animo to test in the level.")]
    public List<CharacterTestInstruction> AnimoTests = new List<CharacterTestInstruction>();
    public List<DogTestInstruction> DogTests = new List<DogTestInstruction>();
    public List<SnowpalTestInstruction> SnowpalTests = new List<SnowpalTestInstruction>();
}

[Serializable]
public class CharacterTestInstruction
{
    /// <summary>
    /// Converts once: when Id is 0 and a name is set, the text after the "Character" prefix is
    /// parsed as the id and the name is cleared, so later calls just return Id. Example:
    /// "Character12" gives 12. A name shorter than the prefix or with a non-numeric suffix throws.
    /// </summary>
    public int UpdateId()
    {
        if (Id == 0 && !string.IsNullOrWhiteSpace(Name))
        {
            Id = int.Parse(Name[ "Character".Length.. ]);
            Name = null;
        }
        return Id;
    }

    [SerializeField]
    public int Id;
    /// <summary>
    /// Hidden legacy field read only by UpdateId and set to null after conversion.
    /// </summary>
    [SerializeField, HideInInspector]
    string Name;

    [Tooltip("List of commands for it to execute when the test is run. If it runs out of commands, it will repeatedly wait.")]
    public List<BrivoRo.Animo.Objects.Character.CharacterObject.Actions> Commands = new List<BrivoRo.Animo.Objects.Character.CharacterObject.Actions>();
}

[Serializable]
public class DogTestInstruction : ItemTestInstruction<BrivoRo.Animo.Objects.Dog.DogObject>
{
    [Serializable]
    public struct DecisionPair
    {
        [Tooltip("If this is checked, the regular dog AI will be used instead of these commands.")]
        public bool Enabled;
        public BrivoRo.Animo.Objects.Dog.DogObject.Actions First;
        public BrivoRo.Animo.Objects.Dog.DogObject.Actions Second;
    }

    [Tooltip("List of commands for it to execute when the test is run. If it runs out of commands, it will revert to its regular behaviour.")]
    public List<DecisionPair> Commands = new List<DecisionPair>();
}

[Serializable]
public class SnowpalTestInstruction : ItemTestInstruction<BrivoRo.Animo.Objects.SnowPal.SnowPalObject>
{
    [Serializable]
    public struct Command
    {
        [Tooltip("If this is checked, the regular snowpal AI will be used instead of these commands.")]
        public bool Enabled;
        public BrivoRo.Animo.Objects.SnowPal.SnowPalObject.Actions Actions;
    }

    [Tooltip("List of commands for it to execute when the test is run. If it runs out of commands, it will revert to its regular behaviour.")]
    public List<Command> Commands = new List<Command>();
}

[Serializable]
public abstract class ItemTestInstruction<T> where T : GridObject
{
    [Tooltip("Which Item is it?")]
    public GridObjectReference<T> Id;
}

[Serializable]
public class CharacterHuskState
{
    [SerializeField] public int Id;
    /// <summary>
    /// Same one-time conversion as CharacterTestInstruction.UpdateId, reading the hidden
    /// CharacterId instead of Name.
    /// </summary>
    public int UpdateId()
    {
        if (Id == 0 && !string.IsNullOrWhiteSpace(CharacterId))
        {
            Id = int.Parse(CharacterId["Character".Length..]);
            CharacterId = null;
        }
        return Id;
    }

    [SerializeField, HideInInspector] string CharacterId;
    public bool IsInHuskMode;
    public bool CanBeUnlocked = false;
}
