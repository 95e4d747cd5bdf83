/*
 * Keeps one scene-wide instance that decides which view is active: an overworld island, the
 * training clouds (one cloud or all of them), or the world map. OpenOverworld, OpenCloud and
 * OpenWorldMap first store a pending target, set the Animator integers and start a camera blend.
 * The Anim_On*Enter methods then make the switch: CloseCurrent shuts the old view, the new one
 * opens, Mode is set and the pending target is cleared. Other methods find or remove a character
 * by searching the live levels and the saved levels in AnimoSystem.Database.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using BrivoRo.Animo.Objects.Character;
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Cached instance. Awake sets it, OnDestroy clears it, and the Instance getter falls back to a
    /// scene search.
    /// </summary>
    private static LevelManager _Instance;

    [Header("SceneRefs")]
    [SerializeField] private CameraController CameraController;
    public Animator Animator;
    public LevelEditor Editor;
    public TrainingCloud TrainingCloud;
    public WorldMap WorldMap;

    public DialogueManager DialogueManager;

    [Header("Animation")]
    [AnimatorParameter]
    public int Anim_Mode;

    [AnimatorParameter]
    public int Anim_CloudIndex;

    public float FadeoutAmount;

    [Header("Modes")]
    public Overworld Overworld = null;

    public static LevelManager Instance
    {
        get
        {
            // The scene search runs only in play mode, so in the editor this returns null unless
            // Awake has already run.
            if (_Instance == null && Application.isPlaying)
            {
                _Instance = FindObjectOfType<LevelManager>();
            }

            return _Instance;
        }
    }

    public LevelManagerModes Mode { get; private set; }
    /// <summary>
    /// MultiCloud and WorldMap have no single level, so they give null. Any other unlisted mode
    /// throws.
    /// </summary>
    public Level Level => Mode switch
    {
        LevelManagerModes.Overworld      => Overworld.Level,
        LevelManagerModes.TrainingCloud  => TrainingCloud.CurrentCloud.Level,
        LevelManagerModes.MultiCloud     => null,
        LevelManagerModes.WorldMap       => null,
        _                                => throw new ArgumentOutOfRangeException()
    };

    /// <summary>
    /// A switch that has been requested but not finished. All three fields go back to null once the
    /// matching Anim_On*Enter runs. A null _targetCloudIndex means the multi-cloud view.
    /// </summary>
    private LevelManagerModes? _targetMode;
    private IslandAsset _targetIslandAsset;
    private int? _targetCloudIndex;

    private void Awake()
    {
        _Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            _Instance = null;
    }

    public void Anim_OnMapEnter()
    {
        // The new mode is passed so CloseCurrent can skip closing when the mode does not change.
        CloseCurrent(LevelManagerModes.WorldMap);
        WorldMap.Open();
        Mode = LevelManagerModes.WorldMap;
        _targetMode = null;
        CameraController.IsInTrainingView = false;
    }

    public void Anim_OnCloudEnter()
    {
        // OpenCloud() with no index leads to MultiCloud. OpenCloud(2) leads to TrainingCloud with
        // CurrentIndex 2.
        var newMode = _targetCloudIndex == null ? LevelManagerModes.MultiCloud : LevelManagerModes.TrainingCloud;
        
        CloseCurrent(newMode, _targetCloudIndex);
        TrainingCloud.CurrentIndex = _targetCloudIndex;
        TrainingCloud.Open();
        Mode = newMode;
        _targetMode = null;
        _targetCloudIndex = null;
        CameraController.IsInTrainingView = true;

    }

    public void Anim_OnOverworldEnter()
    {
        CloseCurrent(LevelManagerModes.Overworld);
        // The island is reloaded only when it differs. Reopening the same island keeps its live
        // grid instead of rebuilding it from saved data.
        if (_targetIslandAsset != Overworld.CurrentIslandAsset)
            Overworld.LoadIsland(_targetIslandAsset);

        Overworld.Open();
        Mode = LevelManagerModes.Overworld;
        // Clearing the targets lets a later OpenOverworld for the same island pass the "already on
        // our way" check.
        _targetIslandAsset = null;
        _targetMode = null;
        CameraController.IsInTrainingView = false;
    }

    public void Initialize()
    {
        InitializeCamera();
        
        var tutorialCompleted = CommonSaveData.GetTutorialState() == TutorialStates.CompletedAll;
        OpenOverworld(tutorialCompleted ? PrefabLibrary.Instance.MainIsland : PrefabLibrary.Instance.TutorialIsland);
        // Called directly, so the overworld is open by the time Initialize returns.
        Anim_OnOverworldEnter();
    }

    private void InitializeCamera()
    {
        var eventSystem = UnityEngine.EventSystems.EventSystem.current;
        
        // The event system captured here is disabled for the whole blend, so UI input is ignored
        // while the camera moves.
        CameraController.BlendStarted += () => eventSystem.enabled = false;
        CameraController.BlendCompleted += () => eventSystem.enabled = true;
    }

    public void ReopenOverworld() => OpenOverworld(Overworld.CurrentIslandAsset);

    public void OpenOverworld(IslandAsset islandAsset)
    {
        if (Mode == LevelManagerModes.Overworld && Overworld.CurrentIslandAsset == islandAsset)
            return; // nothing to do

        // This compares only the pending target, so a request for a different island replaces the
        // island that was pending.
        if (_targetMode == LevelManagerModes.Overworld && _targetIslandAsset == islandAsset)
            return; // already on our way

        _targetIslandAsset = islandAsset;
        _targetMode = LevelManagerModes.Overworld;
        Animator.TrySetInteger(Anim_Mode, (int)_targetMode.Value);
        
        CameraController.BlendTo(Overworld.transform.position);
    }

    public void ReopenCloud() => OpenCloud(TrainingCloud.CurrentIndex);
    public void OpenCloud([CanBeNull] int? index = null)
    {
        Vector3 cameraTarget;

        // For example, from TrainingCloud at index 1, OpenCloud(3) passes both checks. Because
        // Mode is already a cloud mode, Anim_OnCloudEnter runs at once, and CloseCurrent does
        // nothing there because the mode is unchanged.
        if (Mode == LevelManagerModes.TrainingCloud && TrainingCloud.CurrentIndex == index)
            return; // nothing to do

        if (_targetMode == LevelManagerModes.TrainingCloud && _targetCloudIndex == index)
            return; // already heading there

        _targetCloudIndex = index;
        _targetMode = LevelManagerModes.TrainingCloud;
        // -1 tells the animator there is no specific cloud, which is the multi-cloud view.
        Animator.TrySetInteger(Anim_CloudIndex, index ?? -1);
        Animator.TrySetInteger(Anim_Mode, (int)_targetMode.Value);

        if (Mode is LevelManagerModes.TrainingCloud or LevelManagerModes.MultiCloud)
        {
            Anim_OnCloudEnter();
        }

        cameraTarget = index == null
            ? TrainingCloud.CameraPivotTarget.position
            : TrainingCloud.CloudLevels[index.Value].CameraTarget.position;

        CameraController.BlendTo(cameraTarget);
    }

    public void OpenWorldMap()
    {
        if (Mode == LevelManagerModes.WorldMap)
            return;

        if (_targetMode == LevelManagerModes.WorldMap)
            return;

        CameraController.BlendTo(WorldMap.CameraPivotTarget.position);

        _targetMode = LevelManagerModes.WorldMap;
        Animator.TrySetInteger(Anim_Mode, (int)_targetMode.Value);
    }

    /// <summary>
    /// If newMode equals Mode, nothing is closed. Switching between MultiCloud and TrainingCloud
    /// keeps the cloud view open and passes along the relevant index. Every other change, including
    /// a null newMode, closes the current view fully.
    /// </summary>
    public void CloseCurrent(LevelManagerModes? newMode = null, int? newCloudIndex = null)
    {
        if (newMode == Mode)
            return;

        switch (Mode)
        {
            case LevelManagerModes.Overworld:
                Overworld.Close();
                break;
            case LevelManagerModes.MultiCloud when newMode == LevelManagerModes.TrainingCloud:
                TrainingCloud.Close(keepOpen: true, newCloudIndex);
                break;
            case LevelManagerModes.MultiCloud:
                TrainingCloud.Close(keepOpen: false);
                break;
            case LevelManagerModes.TrainingCloud when newMode == LevelManagerModes.MultiCloud:
                TrainingCloud.Close(keepOpen: true, TrainingCloud.CurrentCloud?.CloudIndex);
                break;
            case LevelManagerModes.TrainingCloud:
                TrainingCloud.Close(keepOpen: false);
                break;
            case LevelManagerModes.WorldMap:
                WorldMap.Close();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// A null id gives (null, null). The island and the clouds are searched separately, so both
    /// parts can be set at once.
    /// </summary>
    public (string islandLocation, int? cloudLocation) GetAgentLocation(int? charId)
    {
        if (charId is null)
            return (null, null);
        
        string islandLoc = GetAgentIslandLocation(charId: charId.Value);
        int? cloudLoc = GetAgentCloudLocation(charId: charId.Value);
        
        return (islandLoc, cloudLoc);
    }

    /// <summary>
    /// Returns the index of the first cloud that holds the character. The open cloud is checked
    /// through its live grid, because that grid can differ from its saved LevelData.
    /// </summary>
    private int? GetAgentCloudLocation(int charId)
    {
        for (var i = 0; i < TrainingCloud.CloudLevels.Count; i++)
        {
            var cloudLevel = TrainingCloud.CloudLevels[i];

            // Check for currently open levels
            if (TrainingCloud.CurrentCloud == cloudLevel && cloudLevel.Level.Grid.GetCharacter(charId) != null)
                return i;

            // Check saved levels
            if (cloudLevel.LevelData?.SavedGrid.GetCharacter(charId) != null)
                return i;
        }

        return null;
    }

    /// <summary>
    /// The live overworld level is checked first, then the saved data of each quest island in
    /// PrefabLibrary order. The first match gives the save id.
    /// </summary>
    private string GetAgentIslandLocation(int charId)
    {
        // currently open levels
        if (Mode == LevelManagerModes.Overworld && Level != null &&
            Level.Grid.GetCharacter(charId) != null)
        {
            return Overworld.CurrentIslandAsset.SaveId;
        }

        // saved island levels
        foreach (var quest in PrefabLibrary.Instance.QuestIslands)
        {
            var saveId = quest.SaveId;
            var data = AnimoSystem.Database.Levels.Get(saveId);

            if (data?.SavedGrid.GetCharacter(charId) != null)
                return saveId;
        }

        return null;
    }

    /// <summary>
    /// Removes the character from the saved data of the island where it was found, and writes that
    /// data back.
    /// </summary>
    public void RemoveAgentFromIsland(int characterId)
    {
        var loc = GetAgentLocation(characterId);

        if (loc.islandLocation is null)
            return;
        
        var data = AnimoSystem.Database.Levels.Get(loc.islandLocation);
        var character = data?.SavedGrid.GetCharacter(characterId);
        
        // The open island may hold a character that its saved copy doesn't have yet.
        if (character != null)
        {
            character.DestroyImmediate();

            AnimoSystem.Database.Levels.Update(data);
        }

        // The live copy is removed too. Otherwise Overworld.Close would save it back, because
        // SaveLevel stores the live grid.
        if (Overworld.CurrentIslandAsset.SaveId == loc.islandLocation)
        {
            var openChar = Overworld.Level.Grid.GetCharacter(characterId);
            openChar?.DestroyImmediate();
        }
    }

    /// <summary>
    /// Removes the character from every cloud's saved grid. Live cloud grids are not touched.
    /// </summary>
    public void RemoveAgentFromCloud(int characterId)
    {
        for (var i = 0; i < TrainingCloud.CloudLevels.Count; i++)
        {
            var cloudLevel = TrainingCloud.CloudLevels[i];
            
            // Remove from saved levels
            var saved = cloudLevel.LevelData?.SavedGrid.GetCharacter(characterId);
            saved?.DestroyImmediate();
        }
    }
    
    /// <summary>
    /// The character is found by cloud index only. Any training session on that cloud is stopped
    /// and the level paused before the character is removed from the saved grid. The level is then
    /// reset and its data written back.
    /// </summary>
    public void WakeUpCharacter(int charId)
    {
        var instance = Instance;
        
        if (instance == null)
            return;
        
        int? index = instance.GetAgentLocation(charId).Item2;
        
        if (index == null)
            return;
        
        TrainingSession session = TrainingSessionManager.Instance.GetSessionOnCloud(index.Value);
        session?.Stop();

        CloudLevel level = instance.TrainingCloud.CloudLevels[index.Value];
        level.Level.Pause();

        CharacterObject character = level.LevelData.SavedGrid.GetCharacter(charId);
        character?.DestroyImmediate();

        level.PerformReset();

        AnimoSystem.Database.Levels.Update(level.LevelData);
    }
    /// <summary>
    /// False outside play mode, when no instance exists, or in any mode other than Overworld. The
    /// two helpers below return null in those cases.
    /// </summary>
    public static bool IsInOverworld()
    {
        if (!Application.isPlaying)
            return false;
        
        if (Instance == null)
            return false;

        if (Instance.Mode != LevelManagerModes.Overworld)
            return false;

        return true;
    }

    public static Overworld GetOverworld() =>
        IsInOverworld() ? Instance.Overworld : null;

    public static List<QuestBehaviour> GetCurrentQuestBehaviours() =>
        IsInOverworld() ? Instance.Overworld.IslandController.QuestBehaviours : null;
}
