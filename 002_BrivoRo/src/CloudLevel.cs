using System;
using BrivoRo.Animo;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Numerics;
using UnityEngine;

/// <summary>
/// Training cloud that keeps its level in the database, resets it between episodes and follows the
/// training session on its index.
/// </summary>
public class CloudLevel : LevelObserver
{
    public Level Level = null;
    public LevelData LevelData { get; private set; } = null;

    public int CloudIndex;
    public Animator Animator;
    [AnimatorParameter] public int Anim_ShouldReset;
    public Transform CameraTarget;

    public bool _isPlayingWithoutTraining = false;
    public string LevelId => PrefabLibrary.Instance.GetCloudLevelId(CloudIndex);
    public bool HasEndConditionBeenMet = false;
    public VoxelGrid Grid => Level.Grid;
    
    public override LevelTypes LevelType => LevelTypes.TrainingCloud;
    private static TrainingSessionManager Trainer  => TrainingSessionManager.Instance;
    
    
    private void Awake()
    {
        // A cloud with no stored level starts from a default circular grid under its id.
        var loadedLevel = AnimoSystem.Database.Levels.Get(LevelId);
        if (loadedLevel == null)
        {
            loadedLevel = new LevelData()
            {
                Id = LevelId,
                SavedGrid = MakeDefaultCloudGrid(),
            };
        }

        LevelData = loadedLevel;
        
        PerformReset();
    }

    static VoxelGrid MakeDefaultCloudGrid()
    {
        Vec2Int cloudSize = PrefabLibrary.Instance.CloudLevelSize.ToAnimo().XZ;
        // Example: a 20 by 16 cloud gives radius 20/2-1 = 9.
        int radius = Math.Max(cloudSize.X, cloudSize.Z) / 2 - 1;
        return VoxelGrid.CreateCircle(cloudSize, radius, 1);
    }
    
    public override void BeforeStep(Level level) { }

    public override void AfterStep(Level level)
    {
        if (LevelData?.EndConditions.IsMet(Grid, Level.StepCount) ?? false)
        {
            // End conditions raise the reset flag only while playing; OnReset clears it again.
            if(Level.IsPlaying)
                HasEndConditionBeenMet = true;
        }

        if (Animator)
        {
            Animator.TrySetBool(Anim_ShouldReset, HasEndConditionBeenMet);
        }
    }

    public override void OnReset(Level level)
    {
        HasEndConditionBeenMet = false;
    }

    public void TriggerReset() => HasEndConditionBeenMet = true;
    public void PerformReset()
    {
        if (Animator)
        {
            Animator.TrySetBool(Anim_ShouldReset, false);
        }
        
        // Works on a copy so the wiggles never change the saved grid.
        var grid = LevelData.SavedGrid.Copy();

        // Shuffling only happens during play, so editing always shows the saved layout.
        if (Level.IsPlaying)
        {
            // If things have changed in terms of number of blocks observing
            LevelData.ObjectWiggle.WiggleObjects(grid);
            // If characters have changed
            LevelData.CharacterWiggle.WiggleCharacters(grid);
            // If blocks have changed
            LevelData.BlockWiggle.WiggleBlocks(grid);
        }

        Level.SetGrid(grid);
    }

    public void Open() => Level.Open();
    public void Close()
    {
        // Only saved when not playing, since SaveLevel throws during play.
        if(!Level.IsPlaying)
            SaveLevel();
        Level.Close();
    }
    public void PlayWithoutTraining()
    {
        _isPlayingWithoutTraining = true;
        Level.Play();
    }
    public async void Play()
    {
        TrainingSession currentSession = Trainer.GetSessionOnCloud(CloudIndex);
        // 1. Sanity Check
        if (currentSession != null && currentSession.State != TrainingSession.States.Stopped)
        {
            // 1.1. The Cloud has already started training! Do not restart you fool (dont corrupt the database)
            throw new Exception("Cannot Start duplicate session on training cloud");
        }
        
        if (LevelEditor.Instance != null)
            LevelEditor.Instance.SetTool(LevelEditorTools.Select);
        
        // A running play (without training, or of a session just stopped) is ended at the saved grid
        // first, since SaveLevel throws during play.
        if (Level.IsPlaying)
        {
            Level.Pause();
            PerformReset();
        }

        // Saved before the session is created so the session uses the current grid.
        SaveLevel();

        // this saves current level data into the session
        // This will attempt to open the TrainingManager and prepare the training session
        await Trainer.CreateSession(LevelData, CloudIndex);
    }

    public void Stop()
    {
        // 1. Gets its training session and stops it
        Trainer.GetSessionOnCloud(CloudIndex)?.Stop();
    }

    private void Update()
    {
        var session = Trainer.GetSessionOnCloud(CloudIndex);
        
        // Without training the level runs freely; the flag drops once play stops.
        if (_isPlayingWithoutTraining)
        {
            if (!Level.IsPlaying) 
                _isPlayingWithoutTraining = false;
        }
        else
        {
            // Stop animation (if it's playing)
            if (session == null && Level.IsPlaying)
            {
                Level.Pause();
                PerformReset();
            }

            if (session != null && !Level.IsPlaying)
            {
                PerformReset();
                Level.Play();
            }
        }
    }

    public void SaveLevel()
    {
        // Saving during play would store a grid already changed by the running episode.
        if(Level.IsPlaying)
            throw new Exception("No saving while playing");

        LevelData.SavedGrid = Level.Grid.Copy();
        AnimoSystem.Database.Levels.Update(LevelData);
    }
}
