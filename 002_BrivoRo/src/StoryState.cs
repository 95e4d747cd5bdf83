/*
 * A story state asset holds the dialogues and Imogen setup for one point in the story, together
 * with the save-data conditions that unlock it. AreConditionsMet checks each listed character,
 * cinematic, island and quest against CommonSaveData. ForceConditionsMet writes those same flags
 * to save data. GetCurrentHintDialogues filters the hints that still apply, and the extensions
 * give a state's met flag and its story order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Animo/StoryState")]
public class StoryState : ScriptableObject
{
    /// <summary>
    /// WorldMap sends this to its map animator as the story-state parameter.
    /// </summary>
    public int AnimationId;

    [Header("Dialogues")]
    public Dialogue WorldMapEnterDialogue;
    public Dialogue GoToMainIslandDialogue;
    public Dialogue EnterMainIslandDialogue;
    public Dialogue FirstTimeCloudEnterDialogue;
    
    [Header("Imogen")]
    public ImogenEmotions StartingEmotion;
    public ImogenPositions StartingPosition;
    public ImogenTabletStates StartingTabletState;
    public RuntimeAnimatorController ImogenAnimator;
    
    [Header("UnlockConditions")]
    public CharacterAsset[] UnlockedCharacters = Array.Empty<CharacterAsset>();
    public Cinematic[] WatchedCinematics = Array.Empty<Cinematic>();
    public IslandAsset[] VisitedIslands = Array.Empty<IslandAsset>();
    public QuestAsset[] CompletedQuests = Array.Empty<QuestAsset>();

    public List<HintDialogues> HintDialogues = new ();
    
    // Whether to spawn imogen on the Island
    public bool IsImogenPresent = true;
        
    public bool ReachableInDemo = false;

    public bool AreConditionsMet()
    {
        // In demo mode, a state not marked ReachableInDemo is never met, whatever the save data
        // holds.
        if (!ReachableInDemo && EditorPrefUtils.IsDemoMode)
            return false;
        
        foreach (var c in UnlockedCharacters)
        {
            // Unset array slots are skipped, so they never block the state; with all four arrays
            // empty, the method returns true.
            if (!c)
                continue;
            // In demo mode, characters not usable in the demo stop counting as requirements.
            if (EditorPrefUtils.IsDemoMode && !c.UsableInDemo)
                continue;
            if (!CommonSaveData.IsCharacterUnlocked(c.Id))
                return false;
        }
        
        foreach (var c in WatchedCinematics)
        {
            if (!c)
                continue;
            if (!CommonSaveData.HasCinematicBeenWatched(c.CinematicId))
                return false;
        }
        
        foreach (var c in VisitedIslands)
        {
            if (!c)
                continue;
            if (!CommonSaveData.HasVisitedIsland(c.SaveId))
                return false;
        }
        
        foreach (var c in CompletedQuests)
        {
            if (!c)
                continue;
            if (!CommonSaveData.HasQuestBeenCompleted(c.QuestId))
                return false;
        }
        
        return true;
    }

    /// <summary>
    /// Has no demo-mode exceptions: every non-null entry's flag is set to isMet, including
    /// characters unusable in the demo.
    /// </summary>
    public void ForceConditionsMet(bool isMet)
    {
        foreach (var characterAsset in UnlockedCharacters)
        {
            if (!characterAsset)
                continue;
            
            CommonSaveData.SetCharacterUnlocked(characterAsset.Id, isMet);
        }

        foreach (var cinematic in WatchedCinematics)
        {
            if (!cinematic)
                continue;
            CommonSaveData.SetCinematicWatched(cinematic.CinematicId, isMet);
        }
        
        foreach (var c in VisitedIslands)
        {
            if (!c)
                continue;

            CommonSaveData.SetVisitedIsland(c.SaveId, isMet);
        }
        
        foreach (var c in CompletedQuests)
        {
            if (!c)
                continue;

            CommonSaveData.SetQuestCompleted(c.QuestId, isMet);
        }
    }

    /// <summary>
    /// Counts hints whose locking character is still locked and whose quest is still incomplete; a
    /// hint with neither field set always counts. Pass null to count only, as WorldMap.GetHintState
    /// does, or pass a list to also collect the hints.
    /// </summary>
    public int GetCurrentHintDialogues(List<HintDialogues> outDialogueList = null)
    {
        int numFound = 0;
        foreach (var hint in HintDialogues)
        {
            // Either condition being satisfied in save data drops the hint.
            if (hint.LockedCharacter && CommonSaveData.IsCharacterUnlocked(hint.LockedCharacter.Id))
                continue;
            
            if (hint.IncompleteQuest && CommonSaveData.HasQuestBeenCompleted(hint.IncompleteQuest.QuestId))
                continue;
            
            outDialogueList?.Add(hint);
            numFound++;
        }

        return numFound;
    }
}

public static class StoryStateExtensions
{
    /// <summary>
    /// Decided by CommonSaveData, not by calling AreConditionsMet here.
    /// </summary>
    public static bool IsMet(this StoryState storyState) => CommonSaveData.IsStoryStateMet(storyState);

    /// <summary>
    /// The position in PrefabLibrary's StoryStates serves as story order, and TopicPage compares
    /// these indices; a null state gives -1.
    /// </summary>
    public static int Index(this StoryState storyState) =>
        storyState == null ? -1 : PrefabLibrary.Instance.StoryStates.IndexOf(storyState);
}
