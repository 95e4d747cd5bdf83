/*
 * Describes one character as an asset: id, names, husk prefab lookup, unlock rules and dialogues.
 * Whether the character is unlocked, and the name the player gave it, are read from CommonSaveData
 * by Id, not stored on the asset.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CharacterAsset : ScriptableObject
{
    public int Id;
    
    [Tooltip("The Name of the Item shown to the user.")]
    public string AutonimoName;
    
    [FormerlySerializedAs("DisplayName")]
    public string ImogenName;
    
    public int HuskId;
  
    public CharacterNetwork CharacterNetwork = new();
    
    [FormerlySerializedAs("StoryState")]
    public StoryState RequiredStoryState = null;

    public bool UnlockAutomatically = false;
    
    /// <summary>
    /// Looked up from PrefabLibrary on every access, so Icon and HuskSprite follow whatever prefab
    /// HuskId currently maps to.
    /// </summary>
    public CharacterAnimation HuskPrefab => PrefabLibrary.Instance.GetHuskPrefab(HuskId);
    
    public Sprite Icon => HuskPrefab ? HuskPrefab.Icon : null;
    
    public Sprite HuskSprite => HuskPrefab ? HuskPrefab.HuskSprite : null;
    public Sprite VisionSprite;

    [Header("Unlocking Info")]
    public Dialogue PreUnlockDialogue;
    public Dialogue AskForNameDialogue;
    public Dialogue PostUnlockDialogue;
    public Dialogue PreUnlockDialogueRepeat;
        
    public ItemVariantId UnlockItemOnHuskClick;

    public bool UsableInDemo;

    public bool IsUnlocked => CommonSaveData.IsCharacterUnlocked(Id);
    
    public (string Name, Sprite Icon) GetInfo()
    {
        // During play the name comes from save data and can be null if none was stored; in the
        // editor ImogenName is shown.
        string name = Application.isPlaying ? CommonSaveData.GetCharacterName(Id) : ImogenName;
        return (name, Icon);
    }
}
