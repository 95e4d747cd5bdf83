/// <summary>
/// Holds unlock requirements and checks them against saved progress; every listed requirement must
/// pass, unless the manual lock flag replaces them all with a saved per-id clear flag that
/// ClearManualLock sets and ResetManualLock unsets.
/// </summary>
[System.Serializable]
public class UnlockCondition
{
    public bool ManuallyLocked = false;

    [HelpBox("ALL  of the following conditions must be met")]
    public QuestAsset[] CompletedQuests = new QuestAsset[0];
    public CharacterAsset[] UnlockedCharacters = new CharacterAsset[0];
    public Cinematic[] WatchedCinematics = new Cinematic[0];
    public ItemVariantId[] UnlockedItems = new ItemVariantId[0];
    public int NumberOfCharactersUnlocked = 0;
    public int NumberOfQuestsCompleted = 0;
    public StoryState MinimumStoryState;

    public bool IsMet(string manualLockId = null)
    {
        // A manual lock ignores every other requirement, so only the saved clear flag for
        // manualLockId decides the result.
        if (this.ManuallyLocked) return CommonSaveData.GetManualUnlockClear(manualLockId);
        
        // Null entries are skipped, so empty or all-null arrays pass; the first unmet entry
        // returns false.
        foreach (QuestAsset quest in this.CompletedQuests)
        {
            if (quest == null) continue;
            if (!quest.HasBeenCompleted) return false;
        }
            
        foreach (CharacterAsset character in this.UnlockedCharacters)
        {
            if (character == null) continue;
            if (!CommonSaveData.IsCharacterUnlocked(character.Id)) return false;
        }

        foreach (Cinematic cinematic in this.WatchedCinematics)
        {
            if (cinematic == null) continue;
            if (!cinematic.HasBeenWatched) return false;
        }

        foreach (ItemVariantId item in this.UnlockedItems)
        {
            // Item ids whose type is None are treated as unset and skipped.
            if (item.Item == BrivoRo.Animo.Constants.TypeIds.None) continue;
            if (!CommonSaveData.IsItemUnlocked(item)) return false;
        }
            
        // Counts are minimums: 3 unlocked characters against a required 4 fails, while the default
        // of 0 passes any non-negative count.
        if (CommonSaveData.UnlockedCharacterCount < this.NumberOfCharactersUnlocked) return false;
        if (CommonSaveData.QuestCompletedCount < this.NumberOfQuestsCompleted) return false;

        if (MinimumStoryState != null && !MinimumStoryState.IsMet()) return false;

        return true;
    }

    public void ClearManualLock(string manualLockId)
    {
        CommonSaveData.SetManualUnlockClear(manualLockId, true);
    }

    public void ResetManualLock(string manualLockId)
    {
        CommonSaveData.SetManualUnlockClear(manualLockId, false);
    }
}
