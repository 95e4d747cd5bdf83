/*
 * Persistent progress data that lasts across playthroughs is kept in one JSON file, which Json.NET
 * reads into a lazily created singleton the first time any static accessor is used. Every public
 * method is static and goes through that instance. Each change calls Save, which only marks the
 * data dirty, so the file is actually written when WriteToDiskIfNecessary or Close runs, or
 * straight away if the game is closing or not in play mode. Story progress is worked out from the
 * ordered story states in the prefab library, not from fields kept here.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Tools;
using UnityEngine;

//////////////////////////////////////////////
///////////////////// CommonSaveData /////
/////////////////////////////////////////////
    
// Common stateful data that we only want to trackk accross playthroughs.
// For anything which is temporary (i.e. will just stay the same during the time this *current* play session lives)
// it would be better to just store it in some other place, like on a CharacterState or something.

// Important: If you update this to a new format (and even a new object may count as a follow))
// you need to update the version number. The version number can do two things.
// A) Reset a save file that is outdated.
// B) Support conversion from the old
[JsonObject(MemberSerialization.OptIn)]
public class CommonSaveData
{
    // This will cause it to write change saves this version set them to this save data file.
    // NOTE: If we add an object it isn't guranteed this won't screw up the save when loading an old save.
    // So make sure to updat this every time we change the schema (add or remove an object).
    [JsonProperty]
    public string Version { get; set; } = CurrentVersion.ToString();
    
    /// <summary>
    /// Checked by IsValidVersion: a file is accepted only if it has the same major number and a
    /// minor number no higher than this one.
    /// </summary>
    private static Version CurrentVersion => new Version(1, 0, 0);

    /// <summary>
    /// The file sits in Unity's per-user persistent data folder, so it survives between sessions.
    /// </summary>
    private static string FilePath => Path.Combine(Application.persistentDataPath, "CommonData.json");

    
    [JsonProperty] private TutorialStates TutorialState { get; set; } = TutorialStates.NotStarted;

    /// <summary>
    /// This property has no getter, so Json.NET can only read it from older files and never writes
    /// it; a true value from such a file becomes TutorialStates.CompletedAll.
    /// </summary>
    [JsonProperty]
    [Obsolete]
    private bool IsTutorialOver
    {
        set
        {
            if (value)
                TutorialState = TutorialStates.CompletedAll;
        }
    }
    
    [JsonProperty] private Dictionary<int, string> CharacterNames { get; set; } = new Dictionary<int, string>();

    [JsonProperty] private HashSet<int> UnlockedCharacters { get; set; } = new HashSet<int>();
    

    [JsonProperty] private Dictionary<int, CharacterCosmeticData> CosmeticsByCharacter { get; set; } = new Dictionary<int, CharacterCosmeticData>();
    
    [JsonProperty] private HashSet<string> SaidDialogues { get; set; } = new HashSet<string>();

    
    // List of items which have been bought at the store, which means the player can pick them from the "Recent" list
    // rather than spending real money.
    [JsonProperty] private HashSet<ItemVariantId> UnlockedItemVariants { get; set; } = new HashSet<ItemVariantId>();
    
    /// <summary>
    /// Each entry is a slot on the item bar, and null means an empty slot; SetItemBarItems sizes it
    /// to a fixed count, 10 by default.
    /// </summary>
    [JsonProperty] private List<ItemVariantId?> ItemBarItems { get; set; } = new List<ItemVariantId?>();
    
    [JsonProperty] private HashSet<string> UnlockedCosmetics { get; set; } = new HashSet<string>();
    
    [JsonProperty] private HashSet<string> WatchedCinematics { get; set; } = new HashSet<string>();

    // Stores the very last used/set variant id for the type
    [JsonProperty] private Dictionary<TypeIds, int> LastSetVariant { get; set; } = new Dictionary<TypeIds, int>();

    /// <summary>
    /// Unlike the other sets, this one is public, but SetVisitedIsland and HasVisitedIsland are
    /// still the routes that keep Save in step.
    /// </summary>
    [JsonProperty] public HashSet<string> VisitedIslandSet { get; set; } = new HashSet<string>();

    [JsonProperty] private Dictionary<string, int> QuestAttempts { get; set; } = new Dictionary<string, int>();

    /// <summary>
    /// Keyed by quest ID; each value lists the character IDs that completed it, so a key can be
    /// present with several entries when more than one character qualified.
    /// </summary>
    [JsonProperty] private Dictionary<string, List<int>> AnimoCompletedQuests { get; set; } = new Dictionary<string, List<int>>();

    [JsonProperty] private HashSet<string> ManualConditionUnlocks { get; set; } = new HashSet<string>();
    
    [JsonProperty] private HashSet<string> SeenInfoPanels { get; set; } = new HashSet<string>();

    /// <summary>
    /// These statics, like CharacterResetTimes, are not written to the file, because Json.NET does
    /// not serialize static members; they last only for the current run.
    /// </summary>
    public static ItemVariantId? LastUnlockedItem { get; set; }
    public static string LastUnlockedCosmetic { get; set; }


    // We keep track of this just so we can know to stop writing to disk if we are in the process of
    // shutting down.
    private bool _isDirty = false;
    /// <summary>
    /// Neither flag has JsonProperty, so under OptIn both start false after every load.
    /// </summary>
    private bool _isClosed = false;

    /// <summary>
    /// Holds the loaded data; Clear sets it back to null so the next access reloads from disk or
    /// creates fresh data.
    /// </summary>
    private static CommonSaveData _Instance = null;
    
    /// <summary>
    /// Either reads the existing file or makes defaults and marks them for writing.
    /// </summary>
    private static CommonSaveData Instance
    {
        get
        {
            if (_Instance != null)
                return _Instance;

            if (File.Exists(FilePath))
            {
                Load();   
            }
            else
            {
                // _Instance has to be assigned before Save, because Save reads Instance again and
                // would otherwise run this getter again.
                _Instance = new CommonSaveData();
                Save();
            }

            return _Instance;
        }
    }

    /// <summary>
    /// During play, writing is deferred and only the dirty flag is set. Once Close has run, or
    /// outside play mode such as in the editor, the data is written straight away, so changes made
    /// during shutdown are not lost.
    /// </summary>
    private static void Save()
    {
        Instance._isDirty = true;
        if (Instance._isClosed || !Application.isPlaying)
        {
            // File.SaveData() may not work when quitting when we've already written, but
            // this will at least output our saved data.
            WriteToDiskIfNecessary();
        }
    }
    
    /// <summary>
    /// Serializes the whole singleton, including private members marked JsonProperty, and
    /// overwrites the file. It does nothing when nothing has changed since the last write.
    /// </summary>
    public static void WriteToDiskIfNecessary()
    {
        if (!Instance._isDirty)
            return;     // Nothing old to do.
        
        var json = JsonConvert.SerializeObject(Instance);
        File.WriteAllText(FilePath, json);

        Instance._isDirty = false;
    }

    /// <summary>
    /// Any member missing from the JSON keeps the default from its initializer.
    /// </summary>
    private static void Load()
    {
        var json = File.ReadAllText(FilePath);
        _Instance = JsonConvert.DeserializeObject<CommonSaveData>(json);
    }

    /// <summary>
    /// Reads only the version string, without building the full save, so a caller can check the
    /// file before Instance loads it. A missing file counts as version 1.0.0, while an empty
    /// version, a malformed string or any read or parse error gives null.
    /// </summary>
    public static Version LoadVersion()
    {
        try
        {
            if (!File.Exists(FilePath))
                return new Version(1, 0, 0);
        
            var json = File.ReadAllText(FilePath);

            // Json.NET ignores the other JSON properties here, because VersionData declares only
            // Version.
            var versionData = JsonConvert.DeserializeObject<VersionData>(json);
            var versionStr = versionData?.Version;
            if (string.IsNullOrEmpty(versionStr))
                return null;
            return new Version(versionStr);
        }
        catch
        {
            return null;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    private class VersionData
    {        
        [JsonProperty] public string Version { get; set; } = null;
    }

    /// <summary>
    /// In demo mode, characters whose asset is missing or not usable in the demo are not counted,
    /// so the result can be lower than the size of the stored set.
    /// </summary>
    public static int UnlockedCharacterCount
    {
        get
        {
            if (!EditorPrefUtils.IsDemoMode)
                return Instance.UnlockedCharacters.Count;

            // Count only unlocked chars which can be used in the demo.
            var count = 0;
            foreach (var charId in Instance.UnlockedCharacters)
            {
                var charAsset = PrefabLibrary.Instance.GetCharacterAsset(charId);
                if (charAsset?.UsableInDemo == true)
                    count++;
            }
            return count;
        }
    }
    
    /// <summary>
    /// Counts quests, not characters: a quest finished by three characters adds one.
    /// </summary>
    public static int QuestCompletedCount => Instance.AnimoCompletedQuests.Count;

    
    /// <summary>
    /// With the current 1.0.0, a file at 1.0.7 is valid because the minor numbers match, 1.1.0 is
    /// invalid because its minor 1 is above 0, and 2.0.0 is invalid because the major differs.
    /// </summary>
    public static bool IsValidVersion(Version version)
    {
        return CurrentVersion.Major == version.Major && CurrentVersion.Minor >= version.Minor;
    }

    /// <summary>
    /// The file is deleted at once, but the replacement data is only created on the next access
    /// through Instance.
    /// </summary>
    public static void Clear()
    {        
        if (File.Exists(FilePath))
            File.Delete(FilePath);
        
        _Instance = null;
    }

    /// <summary>
    /// In demo mode, a character that is not usable in the demo reads as locked even when its ID is
    /// stored.
    /// </summary>
    public static bool IsCharacterUnlocked(int id)
    {
        if (EditorPrefUtils.IsDemoMode)
        {
            var asset = PrefabLibrary.Instance.GetCharacterAsset(id);
            if (asset == null || !asset.UsableInDemo)
                return false;
        }
        
        return Instance.UnlockedCharacters.Contains(id);
    }

    /// <summary>
    /// Returns whether anything changed. Because the check goes through IsCharacterUnlocked, in
    /// demo mode a stored non-demo character already reads as locked, so asking to lock it returns
    /// false and leaves its ID in the set.
    /// </summary>
    public static bool SetCharacterUnlocked(int id, bool isUnlocked)
    {
        if (IsCharacterUnlocked(id) == isUnlocked)
            return false;
        
        if (isUnlocked)
            Instance.UnlockedCharacters.Add(id);
        else
            Instance.UnlockedCharacters.Remove(id);
        Save();
        return true;
    }

    public static void ClearQuestProgress()
    {
        Instance.QuestAttempts.Clear();
        Instance.AnimoCompletedQuests.Clear();
        
        // Hack: We've had to reset info panels in the past when we ran out of island quests
        // as an accident. We've since incremented the item quest counts to avoid them, but because
        // the info panels could still reset this we mimic that behaviour here via this hacky note.
        ClearSeenInfoPanels();
        
        Save();
    }

    public static TutorialStates GetTutorialState() => Instance.TutorialState;
    public static void SetTutorialState(TutorialStates state)
    {
        Instance.TutorialState = state;
        Save();
    }
    public static bool HasSaidDialogue(string dialogueId) => Instance.SaidDialogues.Contains(dialogueId);
    public static void SetSaidDialogue(string dialogueId, bool didSay)
    {
        if (didSay ? Instance.SaidDialogues.Add(dialogueId) : Instance.SaidDialogues.Remove(dialogueId))
	        Save();
    }
    public static void ClearSaidDialogues()
    {
        Instance.SaidDialogues.Clear();
        Save();
    }

    public static void ClearUnlockedCharacters()
    {
        Instance.UnlockedCharacters.Clear();
        Save();
    }
    /// <summary>
    /// HashSet.Add ignores IDs already present; Save runs once after the loop, even if nothing was
    /// added.
    /// </summary>
    public static void UnlockAllCharacters()
    {
        foreach (var character in PrefabLibrary.Instance.Characters)
        {
            Instance.UnlockedCharacters.Add(character.Id);
        }
        Save();
    }
    /// <summary>
    /// Passes false for doDialogue so unlocking every item triggers no unlock dialogues; each newly
    /// added variant also takes an empty item-bar slot and calls Save itself.
    /// </summary>
    public static void UnlockAllItems()
    {
        foreach(var item in PrefabLibrary.Instance.Items)
        {
            foreach(var variant in item.Variants)
                SetItemUnlocked(variant.Id, true, false);
        }
    }
    
    /// <summary>
    /// Returns the stored list itself, not a copy, so edits by the caller change the saved data
    /// without marking it dirty until a setter runs.
    /// </summary>
    public static List<ItemVariantId?> GetItemBarItems() => Instance.ItemBarItems;

    public static void SetItemBarItems(List<ItemVariantId?> itemList, int count = 10)
    {
        // The input is copied first because callers such as SetItemUnlocked pass the list from
        // GetItemBarItems, which is ItemBarItems itself; clearing it without the copy would empty
        // the source.
        using var copy = PooledList<ItemVariantId?>.Acquire();
        copy.List.AddRange(itemList);
        
        Instance.ItemBarItems.Clear();
        Instance.ItemBarItems.AddRange(copy.List);
        // Sizes the bar to count slots, with null as the value for empty slots.
        EnumerableExtensions.SetSize(Instance.ItemBarItems, count, null);
        Save();
    }

    /// <summary>
    /// Setting _isClosed first means any Save made after this point writes at once instead of
    /// waiting.
    /// </summary>
    public static void Close()
    {
        Instance._isClosed = true;
        WriteToDiskIfNecessary();
    }

    /// <summary>
    /// Null or 0 gives null. Otherwise a missing or null entry is replaced by new data for that
    /// character, which is stored and marks the save dirty, so the first lookup for a character
    /// creates its record.
    /// </summary>
    public static CharacterCosmeticData GetCosmeticData(int? characterId)
    {
        if (characterId == null || characterId == 0)
            return null;
        
        if (Instance.CosmeticsByCharacter.TryGetValue(characterId.Value, out var cosmeticData))
        {
            if (cosmeticData != null)
                return cosmeticData;
        }

        cosmeticData = new CharacterCosmeticData {CharacterId = characterId.Value};
        SetCosmeticData(cosmeticData);
        return cosmeticData;
    }
    
    /// <summary>
    /// A character ID of 0 is rejected here, matching the 0 check in GetCosmeticData.
    /// </summary>
    public static void SetCosmeticData(CharacterCosmeticData data)
    {
        if (data == null || data.CharacterId == 0)
            throw new ArgumentException("data or character id Null");
        
        Instance.CosmeticsByCharacter[data.CharacterId] = data;
        Save();
    }

    /// <summary>
    /// Returns null both for a null ID and for a character that has never been given a name.
    /// </summary>
    public static string GetCharacterName(int? characterId)
    {
        if (!characterId.HasValue)
            return null;
        
        return Instance.CharacterNames.TryGetValue(characterId.Value, out var name) ? name : null;
    }

    public static void SetCharacterName(int id, string name)
    {
        Instance.CharacterNames[id] = name;
        Save();
    }

    /// <summary>
    /// Save runs only when the set actually changes, so repeating a visit costs nothing.
    /// </summary>
    public static void SetVisitedIsland(string islandSaveId, bool isVisited = true)
    {
        if ((isVisited ? Instance.VisitedIslandSet.Add(islandSaveId) : Instance.VisitedIslandSet.Remove(islandSaveId)))
            Save();
    }

    /// <summary>
    /// Each new visit already saves; the last Save marks the data dirty even when every island was
    /// already visited.
    /// </summary>
    public static void VisitAllIslands()
    {
        foreach (var island in PrefabLibrary.Instance.QuestIslands)
        {
            SetVisitedIsland(island.SaveId, true);
        }
        Save();
    }

    public static bool HasVisitedIsland(string islandSaveId) => Instance.VisitedIslandSet.Contains(islandSaveId);
        
    /// <summary>
    /// Kept in memory only, with no JsonProperty, and keyed by character ID against Unity's
    /// Time.time.
    /// </summary>
    private static Dictionary<int, float> CharacterResetTimes { get; set; } = new Dictionary<int, float>();

    public static void SetCharacterResetting(int charId)
    {
	    // Called at Time.time 10, the character counts as resetting until 13.
	    CharacterResetTimes[charId] = Time.time + 3f; // 3 seconds should suffice
    }

    public static bool IsCharacterResetting(int? charId)
    {
        if (!charId.HasValue)
            return false;
        
	    // A character that was never set, or whose time has passed, is not resetting.
	    return CharacterResetTimes.TryGetValue(charId.Value, out var timeout) && timeout > Time.time;
    }

    /// <summary>
    /// True when any variant of the item type is unlocked. In demo mode, variants not usable in the
    /// demo are skipped, so an unlocked non-demo variant does not count. An unknown type gives
    /// false.
    /// </summary>
    public static bool IsItemUnlocked(TypeIds? item)
    {
        var itemAsset = PrefabLibrary.Instance.GetItemAsset(item);
        if (itemAsset == null)
            return false;
        
        foreach (var variant in itemAsset.Variants)
        {
            if (EditorPrefUtils.IsDemoMode && !variant.UsableInDemo)
                continue;
            
            if (Instance.UnlockedItemVariants.Contains(variant.Id))
                return true;
        }

        return false;
    }

    /// <summary>
    /// For one variant, demo mode treats a missing or non-demo variant asset as locked, whatever
    /// the stored set holds.
    /// </summary>
    public static bool IsItemUnlocked(ItemVariantId? itemVariant)
    {
        if (!itemVariant.HasValue)
            return false;
        
        if (EditorPrefUtils.IsDemoMode)
        {
            var variantAsset = PrefabLibrary.Instance.GetItemVariant(itemVariant);
            if (variantAsset == null || !variantAsset.UsableInDemo)
                return false;
        }
        
        return Instance.UnlockedItemVariants.Contains(itemVariant.Value);
    }

    /// <summary>
    /// Returns early when the set does not change, so repeat calls do not show the dialogue again
    /// or touch the item bar.
    /// </summary>
    public static void SetItemUnlocked(ItemVariantId itemVariant, bool isUnlocked, bool doDialogue)
    {
	    if (!(isUnlocked ? Instance.UnlockedItemVariants.Add(itemVariant) : Instance.UnlockedItemVariants.Remove(itemVariant)))
		    return;

        if (isUnlocked)
        {
            // Only new unlocks update LastUnlockedItem; locking a variant leaves it as it was.
            LastUnlockedItem = itemVariant;

            var itemVariantAsset = PrefabLibrary.Instance.GetItemVariant(itemVariant);
            if (doDialogue && itemVariantAsset != null && itemVariantAsset.UnlockDialogue)
                DialogueManager.Instance.TriggerDialogue(itemVariantAsset.UnlockDialogue, false);
            
            var list = GetItemBarItems();
            // The variant goes into the first empty slot; if every slot is full, it is unlocked
            // but not put on the bar.
            var index = list.IndexOf(null);
            if (index >= 0)
            {
                // Item bar max size is 10.
                list[index] = itemVariant;
                SetItemBarItems(list);
            }
        }

        if (!isUnlocked)
        {
            // Remove from the item bar if it's there.
            var list = GetItemBarItems();
            // List.Remove takes out the first matching slot and shifts later items left;
            // SetItemBarItems then sizes the list back to the slot count.
            if (list.Remove(itemVariant))
                SetItemBarItems(list);
        }
            
        Save();
    }
    
    /// <summary>
    /// Picks which variant stands for a type. A variant index set through SetTitularItemVariant
    /// wins. Otherwise it takes the first variant that is shown in the library and unlocked,
    /// checked with the demo-aware IsItemUnlocked, and if there is none it falls back to variant
    /// index 0.
    /// </summary>
    public static ItemVariantId GetTitularItemVariant(TypeIds typeId)
    {
        // The stored index is used without checking that the variant exists or is unlocked.
        if (Instance.LastSetVariant.TryGetValue(typeId, out var variantIndex))
            return new ItemVariantId(typeId, variantIndex);

        var itemAsset = PrefabLibrary.Instance.GetItemAsset(typeId);
        if (itemAsset != null)
        {
            foreach (var itemVariant in itemAsset.Variants)
            {
                if (itemVariant.IsShownInLibrary && IsItemUnlocked(itemVariant.Id))
                    return itemVariant.Id;
            }
        }

        return new ItemVariantId(typeId, 0);
    }
    
    /// <summary>
    /// Overwrites the index stored for this type, so GetTitularItemVariant returns it from then on.
    /// </summary>
    public static void SetTitularItemVariant(TypeIds typeId, int variantIndex)
    {
        Instance.LastSetVariant[typeId] = variantIndex;
        Save();
    }
    public static void ClearUnlockedItems()
    {
        Instance.UnlockedItemVariants.Clear();
        Save();
    }

    public static bool IsCosmeticUnlocked(string cosmeticId)
    {
        if (cosmeticId == null)
            return false;
        
        return Instance.UnlockedCosmetics.Contains(cosmeticId);
    }

    /// <summary>
    /// A null or empty ID is logged as an error and ignored. LastUnlockedCosmetic changes only when
    /// the ID was newly added.
    /// </summary>
    public static void SetCosmeticUnlocked(string cosmeticId, bool isUnlocked)
    {
        if (string.IsNullOrEmpty(cosmeticId))
        {
            Debug.LogError("Unlocked Invalid Cosmetic");
            return;
        }

        if (!(isUnlocked ? Instance.UnlockedCosmetics.Add(cosmeticId) : Instance.UnlockedCosmetics.Remove(cosmeticId)))
	        return;

        if (isUnlocked)
            LastUnlockedCosmetic = cosmeticId;

        Save();
    }

    public static void ClearUnlockedCosmetics()
    {
        Instance.UnlockedCosmetics.Clear();
        Save();
    }

    /// <summary>
    /// Each call to SetCosmeticUnlocked saves on its own, and already unlocked cosmetics are
    /// skipped by the set.
    /// </summary>
    public static void UnlockAllCosmetics()
    {
        var slots = PrefabLibrary.Instance.CosmeticSlotPrefabs;
        foreach (var slot in slots)
        {
            foreach (var cosmetic in slot.Cosmetics)
                SetCosmeticUnlocked(cosmetic.CosmeticId, true);
        }
    }
    public static bool HasCinematicBeenWatched(string cinematicId)
    {
        if (cinematicId == null)
            return false;
        
        return Instance.WatchedCinematics.Contains(cinematicId);
    }

    public static void SetCinematicWatched(string cinematicId, bool wasWatched)
    {
        if (wasWatched ? Instance.WatchedCinematics.Add(cinematicId) : Instance.WatchedCinematics.Remove(cinematicId))
	        Save();
    }

    public static void ClearWatchedCinematics()
    {
        Instance.WatchedCinematics.Clear();
        Save();
    }

    public static void WatchAllCinematics()
    {
        var cinematics = PrefabLibrary.Instance.Cinematics;
        foreach (var cinematic in cinematics)
        {
            SetCinematicWatched(cinematic.CinematicId, true);
        }
        Save();
    }
    
    public static bool HasInfoPanelBeenSeen(string infoPanelId)
    {
        if (infoPanelId == null)
            return false;
        
        return Instance.SeenInfoPanels.Contains(infoPanelId);
    }

    public static void SetInfoPanelSeen(string infoPanelId, bool wasSeen)
    {
        if (wasSeen ? Instance.SeenInfoPanels.Add(infoPanelId) : Instance.SeenInfoPanels.Remove(infoPanelId))
	        Save();
    }

    public static void ClearSeenInfoPanels()
    {
        Instance.SeenInfoPanels.Clear();
        Save();
    }
    /// <summary>
    /// This overload tracks no characters: it adds the quest with a one-entry list only if the
    /// quest is absent, and marking it incomplete removes the whole entry, including any IDs added
    /// by the character overload.
    /// </summary>
    public static void SetQuestCompleted(string questId, bool isCompleted)
    {
        var animoCompletedQuests = Instance.AnimoCompletedQuests;

        var changed = false;
        if (!isCompleted) 
            changed = animoCompletedQuests.Remove(questId);
        else if (!animoCompletedQuests.ContainsKey(questId))
        {
            animoCompletedQuests.Add(questId, new List<int> {1});
            changed = true;
        }

        if (changed)
            Save();
    }
    
    // Added List of Ids to support counting multiple attempts for a single qualified id. 
    // This happens when a quest has multiple characters that all can complete it. 
    // Sometimes when two character of that group are added, both complete the quest. 
    public static void SetQuestCompleted(string questId, List<CharacterBehaviour> characters, bool isCompleted)
    {
        // The same quest can gain an ID for each qualifying character. On completion, a list is
        // created if needed and each non-null character's ID is added once.
        var animoCompletedQuests = Instance.AnimoCompletedQuests;

        animoCompletedQuests.TryGetValue(questId, out var completedCharacterIds);
        
        var changed = false;
        if (isCompleted)
        {
            if (completedCharacterIds == null)
                completedCharacterIds = animoCompletedQuests[questId] = new List<int>();

            foreach (var charBehaviour in characters)
            {
                if (charBehaviour == null)
                    continue;
                
                var charId = charBehaviour.Character.CharacterId;
                var isNewCompletion = !completedCharacterIds.Contains(charId);
                if (!isNewCompletion)
                    continue;
                
                completedCharacterIds.Add(charId);
                changed = true;
            }
        }
        else if (completedCharacterIds != null)
        {
            foreach (var charBehaviour in characters)
            {
                if (charBehaviour == null)
                    continue;

                var charId = charBehaviour.Character.CharacterId;
                changed |= completedCharacterIds.Remove(charId);
            }

            // Once the last ID is gone the quest key is removed, so HasQuestBeenCompleted(questId)
            // turns false. With [5, 7], removing 5 leaves [7] and the quest stays completed;
            // removing 7 then drops the key.
            if (changed && completedCharacterIds.Count == 0)
                animoCompletedQuests.Remove(questId);
        }
        
        
        if (changed)
            Save();
    }

    /// <summary>
    /// Quests never attempted count as 0.
    /// </summary>
    public static int GetQuestAttempts(string questId)
    {
        return Instance.QuestAttempts.TryGetValue(questId, out var attempts) ? attempts : 0;
    }

    public static bool HasQuestBeenCompleted(string questId)
    {     
        return Instance.AnimoCompletedQuests.ContainsKey(questId);
    }
    
    /// <summary>
    /// True only if this character's ID is in the quest's list; a missing quest gives false.
    /// </summary>
    public static bool HasQuestBeenCompleted(string questId, int characterId)
    {
        var hasKey = Instance.AnimoCompletedQuests.TryGetValue(questId, out var charIds);
        return hasKey && charIds.Contains(characterId);
    }
    
    /// <summary>
    /// An absent entry counts as 0, so setting 0 on an unknown quest stores nothing and does not
    /// save.
    /// </summary>
    public static void SetQuestAttempts(string questId, int newAttempts)
    {
        var oldAttempts = Instance.QuestAttempts.TryGetValue(questId, out var attempts) ? attempts : 0;
        if (oldAttempts == newAttempts)
            return;
        
        Instance.QuestAttempts[questId] = newAttempts;
        Save();
    }
    
    /// <summary>
    /// A missing entry starts at 0, so the first call with the default delta stores 1; a negative
    /// delta lowers the count. Save runs on every call.
    /// </summary>
    public static void IncrementQuestAttempts(string questId, int delta = 1)
    {
        var oldAttempts = Instance.QuestAttempts.TryGetValue(questId, out var attempts) ? attempts : 0;
        Instance.QuestAttempts[questId] = oldAttempts + delta;
        Save();
    }

    /// <summary>
    /// Returns whether the condition ID is in the set; a null ID gives false instead of reaching
    /// the set.
    /// </summary>
    public static bool GetManualUnlockClear(string unlockConditionId)
    {
        if (unlockConditionId == null)
            return false;
        
        return Instance.ManualConditionUnlocks.Contains(unlockConditionId);
    }

    public static void SetManualUnlockClear(string unlockConditionId, bool isUnlocked)
    {
        if (isUnlocked ? Instance.ManualConditionUnlocks.Add(unlockConditionId) : Instance.ManualConditionUnlocks.Remove(unlockConditionId))
	        Save();
    }

    public static void ClearManualUnlocks()
    {
        Instance.ManualConditionUnlocks.Clear();
        Save();
    }
    
    // This is the major user-side state tracking of the story which drives story progression.
    public static bool IsStoryStateMet(StoryState storyState)
    {
        // A null state counts as met, so callers can leave a requirement empty.
        if (storyState == null)
	        return true;

        var storyStates = PrefabLibrary.Instance.StoryStates;
        // A state outside the library has no place in the order, so only its own conditions
        // decide, and an error is logged.
        if (!storyStates.Contains(storyState))
        {
            Debug.LogError("State not in prefab library: " + storyState.name);
            return storyState.AreConditionsMet();
        }
        
        // States are read in library order as a chain: with A, B, C where A is met, B is not and C
        // is met, asking for C returns false because the walk stops at B.
        foreach (var state in storyStates)
        {
            var isConditionMet = state.AreConditionsMet();
            if (!isConditionMet)
                return false;   // Once a state is false they all are.
		        
            // Break before incrementing farther than requested.
            if (state == storyState)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the last state in the unbroken run of met states from the start of the list, or null
    /// when the first state is unmet.
    /// </summary>
    public static StoryState GetCurrentStoryState()
    {
        var storyStates = PrefabLibrary.Instance.StoryStates;
        
        StoryState currentState = null;
        foreach (var state in storyStates)
        {       
            var isConditionMet = state.AreConditionsMet();
            if (!isConditionMet)
		        break;
		        
            currentState = state;
        }

        return currentState;
    }

    public static StoryState GetPreviousStoryState()
    {
        // Efficiency is unimportant as this is only triggered by dev cheats.
        var storyStates = PrefabLibrary.Instance.StoryStates;

        // With A and B met and C not, the walk ends with lastState B and prevState A, so A is
        // returned. With fewer than two leading met states the result is null.
        StoryState lastState = null;
        StoryState prevState = null;
        
        foreach (var state in storyStates)
        {       
            var isConditionMet = state.AreConditionsMet();
            if (!isConditionMet)
                break;
		        
            prevState = lastState;
            lastState = state;
        }

        return prevState;
    }
    
    
    // Forcibly resets all story states to the passed-in state.
    public static void ResetStoryState(StoryState newStoryState)
    {
        // Sets each state's conditions directly, leaving whatever ForceConditionsMet does to
        // persist them.
        var storyStates = PrefabLibrary.Instance.StoryStates;
        
        if (newStoryState == null)
        {
            // Clear it all.
            foreach (var state in storyStates)
                state.ForceConditionsMet(false);
            return;
        }
        
        // For a state at index 2 out of five, states 0, 1 and 2 are forced met and 3 and 4 unmet,
        // so GetCurrentStoryState then returns it.
        var newStateIndex = storyStates.IndexOf(newStoryState);
        if (newStateIndex < 0)
        {
            // Save as a special case, if the state is not in the prefab lib, we turn off all other states and set the desired one on.
            foreach (var state in storyStates)
                state.ForceConditionsMet(false);
            
            newStoryState.ForceConditionsMet(true);
            return;
        }

        // Note, we use index to conditionally turn things off, which will also save out to the CommonSaveData.
        for (var i = 0; i < storyStates.Count; i++)
            storyStates[i].ForceConditionsMet(i <= newStateIndex);
    } 
}

/// <summary>
/// Swaps a delimiter character for a marker string and back, so a sanitized string holds no
/// delimiter while Desanitize can restore the text.
/// </summary>
internal class ComplexKeyConverter
{
    const string Sentinel = "&SENTINEL&";
    /// <summary>
    /// With delimiter ',' the input "a,b" becomes "a&amp;SENTINEL&amp;b"; a string with no
    /// delimiter is returned as it is.
    /// </summary>
    public static string Sanitize(string str, char delimiter)
    {
        return str.Contains(delimiter) ? str.Replace(delimiter.ToString(), Sentinel) : str;
    }
    
    /// <summary>
    /// Turns every marker back into the delimiter, so "a&amp;SENTINEL&amp;b" with ',' gives "a,b"
    /// again.
    /// </summary>
    public static string Desanitize(string str, char delimiter)
    {
        return str.Contains(Sentinel) ? str.Replace(Sentinel, delimiter.ToString()) : str;
    }
}
