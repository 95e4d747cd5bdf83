/*
 * Hosts one island level. LoadIsland rebuilds it from saved data, Open and Close start and stop
 * it, and Close writes the live grid back to the database under the island's save id. Its step
 * hooks forward to the island's controller. On animation-preview islands they also apply scripted
 * per-step commands, then replace the grid after the test's duration.
 */
using System;
using System.Linq;
using BrivoRo.Animo.Data.Database.Tables;

public class Overworld : LevelObserver
{
    public Level Level = null;
    public IslandController IslandController = null;

    /// <summary>
    /// Makes Open initialize only once and Close save only once.
    /// </summary>
    public bool IsOpen = false;

    public IslandAsset CurrentIslandAsset = null;

    public override LevelTypes LevelType => CurrentIslandAsset switch
    {
        { IslandType: IslandTypes.QuestIsland }     => LevelTypes.QuestIsland,
        { IslandType: IslandTypes.AnimationPreview } => LevelTypes.AnimationPreview,
        { IslandType: IslandTypes.MainIsland }      => LevelTypes.MainIsland
    };

    public void LoadIsland(IslandAsset islandAsset)
    {
        // Closing first saves the current island before its level is replaced.
        Close();

        // This starts true and only the main island turns it off, so every other island is also
        // loaded with forceOverwrite set.
        bool isTutorial = true;

        if (islandAsset == PrefabLibrary.Instance.TutorialIsland)
            isTutorial = true;

        if (islandAsset == PrefabLibrary.Instance.MainIsland)
            isTutorial = false;

        // Setup level
        var data = islandAsset.GetOrCreateLevel(forceOverwrite: isTutorial);
        if (IslandController)
        {
            Destroy(IslandController.gameObject);
            IslandController = null;
        }

        CurrentIslandAsset = islandAsset;

        // Make new grid:
        var newGrid = data.SavedGrid.Copy();

        Level.SetGrid(newGrid);

        // Characters already unlocked in the common save are removed from the live grid. ToList
        // takes a snapshot, so removing them does not change the collection being iterated.
        if (islandAsset.IslandType == IslandTypes.QuestIsland && islandAsset != PrefabLibrary.Instance.TutorialIsland)
        {
            // Destroy already unlocked characters:
            var list = Level.Grid.Characters.ToList();

            foreach (var character in list)
            {
                if (CommonSaveData.IsCharacterUnlocked(character.CharacterId)) character.DestroyImmediate();
            }
        }

        // Prepare material
        if (islandAsset.SharedBlockMaterial)
            Level.View.UpdateBlockMaterial(islandAsset.SharedBlockMaterial);

        // Setup Island
        IslandController = Instantiate(islandAsset.EnvironmentPrefab, transform, false);
        IslandController.Initialize(Level, islandAsset);
    }

    /// <summary>
    /// Throws if no island has been loaded. The level opens and the controller is told only on the
    /// first call, but play or pause is applied on every call.
    /// </summary>
    public void Open(bool startPaused = false)
    {
        if (!IsOpen)
        {
            if (IslandController == null)
                throw new Exception("No Island Loaded");

            Level.Open(doTransition: true);
            IslandController.OnEnter(Level, CurrentIslandAsset);
            IsOpen = true;
        }

        if (!startPaused)
            Play();
        else
            Pause();
    }

    public void Close()
    {
        if (!IsOpen)
            return;

        IsOpen = false;

        // The controller is told first, then the level is paused and saved before its close
        // transition.
        IslandController.OnExiting();
        Pause();
        SaveLevel();
        Level.Close(doTransition: true);
    }

    private void SaveLevel()
    {
        LevelTable levels = AnimoSystem.Database.Levels;

        // Uses the existing record, or makes a new one keyed by the island's save id, then stores
        // the live grid in it.
        var data = levels.Get(CurrentIslandAsset.SaveId) ?? new() { Id = CurrentIslandAsset.SaveId };

        data.SavedGrid = Level.Grid;

        levels.Update(data);
    }

    public void Play()
    {
        Level.Play();
    }

    public void Pause()
    {
        Level.Pause();
    }

    public override void BeforeStep(Level level)
    {
        if (CurrentIslandAsset.IslandType == IslandTypes.AnimationPreview)
        {
            // A test's command is chosen by step index. Past the end of its list, characters get
            // the Blank action, and dogs and snowpals get a disabled entry, which leaves their
            // overrides unchanged.
            int step = level.StepCount;

            foreach (var test in CurrentIslandAsset.AnimationTest.AnimoTests)
            {
                var commands = test.Commands;

                var next = commands.Count <= step
                    ? BrivoRo.Animo.Objects.Character.CharacterObject.Actions.Blank
                    : commands[step];

                var characterBehaviour = level.Controller.GetCharacterBehaviour(test.Id);

                if (characterBehaviour == null)
                    continue;

                characterBehaviour.Character.NextAction = next;
            }

            foreach (var test in CurrentIslandAsset.AnimationTest.DogTests)
            {
                var commands = test.Commands;

                var next = new DogTestInstruction.DecisionPair(){ Enabled = false};

                if (commands.Count > step)
                    next = commands[step];

                var dog = level.Grid.GetObjectById<BrivoRo.Animo.Objects.Dog.DogObject>(test.Id.InstanceId);

                if (dog == null)
                    continue;

                if (!next.Enabled)
                    continue;
                
                dog.firstActionOverride = next.First;
                dog.secondActionOverride = next.Second;
            }
            
            foreach (var test in CurrentIslandAsset.AnimationTest.SnowpalTests)
            {
                var commands = test.Commands;

                var next = new SnowpalTestInstruction.Command(){ Enabled = false};

                if (commands.Count > step)
                    next = commands[step];

                var snowpal = level.Grid.GetObjectById<BrivoRo.Animo.Objects.SnowPal.SnowPalObject>(test.Id.InstanceId);

                if (snowpal == null)
                    continue;

                if (!next.Enabled)
                    continue;
                
                snowpal.ActionOverride = next.Actions;
            }
        }
        
        // The controller runs after the preview commands are set, while in AfterStep it runs
        // before the preview check.
        if (IslandController)
            IslandController.BeforeStep();
    }

    public override void AfterStep(Level level)
    {
        if (IslandController)
            IslandController.AfterStep();
        
        if (CurrentIslandAsset.IslandType == IslandTypes.AnimationPreview)
        {
            // For example, with Duration 20 the grid is replaced by a fresh copy of OriginalGrid
            // once StepCount reaches 21.
            if (level.StepCount > CurrentIslandAsset.AnimationTest.Duration)
            {
                level.SetGrid(CurrentIslandAsset.OriginalGrid.Copy());
            }
        }
    }

    public override void OnReset(Level level)
    {
    }
}
