/*
 * Manages the training environment's cloud levels. On wake it trims the list to the
 * PrefabLibrary's cloud count. Open and Close switch the environment controller and the cloud
 * levels together, and GetCloudIndex finds a cloud by its Level. While the level manager is in
 * training-cloud mode away from the tutorial island, it requests the current story state's
 * first-time cloud dialogue every frame.
 */
using System.Collections.Generic;
using Quest;
using BrivoRo.Animo;
using TMPro;
using UnityEngine;

public class TrainingCloud : MonoBehaviour
{
    [EditModeOnly]
    public List<CloudLevel> CloudLevels = new List<CloudLevel>();
    public GameObject TrainingEnvironmentController;

    public Transform CameraPivotTarget;

    private static TrainingSessionManager Trainer => TrainingSessionManager.Instance;

    public int? CurrentIndex;
    /// <summary>
    /// Null when no cloud is current; Close always resets it to null.
    /// </summary>
    public CloudLevel CurrentCloud => CurrentIndex == null ? null : CloudLevels[CurrentIndex.Value];

    private int? _skipCloudSyncIndex = null;

    void Awake()
    {
        int correctCount = PrefabLibrary.Instance.CloudCount;
        if (CloudLevels.Count != correctCount)
        {
            Debug.LogError("Update CloudCount in Prefab Library to add more clouds");
            // Only a list longer than CloudCount is trimmed; a shorter one is left as it is after
            // the error.
            if (CloudLevels.Count > correctCount)
                CloudLevels.RemoveRange(correctCount, CloudLevels.Count-correctCount);
        }
    }

    void Update()
    {
        if (LevelManager.Instance.Mode == LevelManagerModes.TrainingCloud)
        {
            var overworld = LevelManager.GetOverworld();
            var islandAsset = overworld?.CurrentIslandAsset;
            if ( islandAsset != PrefabLibrary.Instance.TutorialIsland &&
                (CommonSaveData.GetCurrentStoryState()?.FirstTimeCloudEnterDialogue is {} dialogue) && dialogue != null)
            {
                DialogueManager.Instance.TriggerDialogue(dialogue, false);
            }
        }
    }

    /// <summary>
    /// Linear search comparing each cloud's Level with ==; returns null when no cloud holds the
    /// level.
    /// </summary>
    public int? GetCloudIndex(Level level)
    {
        for (int i = 0; i < CloudLevels.Count; i++)
        {
            if (CloudLevels[i].Level == level) 
                return i;
        }

        return null;
    }

    public void Open()
    {
        TrainingEnvironmentController.gameObject.SetActive(true);

        foreach (CloudLevel cloudLevel in CloudLevels)
        {
            cloudLevel.Open();
        }
    }
    
    public void Close(bool keepOpen, int? allowedCloudIndex = null)
    {
        // The current cloud is cleared on every close, even when the environment stays open.
        CurrentIndex = null;
        
        // just unload everything
        if (!keepOpen)
        {
            TrainingEnvironmentController.gameObject.SetActive(false);
        }
        foreach (CloudLevel cloudLevel in CloudLevels)
        {
            // A cloud stays open only when its CloudIndex equals allowedCloudIndex; all others are
            // closed.
            if (cloudLevel.CloudIndex != allowedCloudIndex) cloudLevel.Close();
        }
    }
}
