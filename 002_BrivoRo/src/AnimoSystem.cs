/*
 * Keeps one persistent runtime object that starts the game's services and records how far startup
 * got in an AnimoSystemStates value. Awake destroys any duplicate, then awaits InitializeInternal:
 * check the save version, open the database under persistentDataPath, prune agents, seed default
 * save data, start analytics, training sessions and the model manager, then ask whether the
 * runtime trainer is installed. The resulting state gates later calls: Install runs only from
 * Uninstalled, while per-frame saving and the quit shutdown run only when Complete. The static
 * accessors read through Instance, so Database throws a NullReferenceException if used before
 * Awake has assigned it.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;

public class AnimoSystem : MonoBehaviour
{
    public static AnimoSystem Instance { get; private set; }
    
    public static AnimoDatabase Database => Instance._database;
    public static PrefabLibrary Library => PrefabLibrary.Instance;

    /// <summary>
    /// Returns 0 when Instance is null or its object has been destroyed, because Unity's
    /// object-to-bool conversion treats destroyed objects as false.
    /// </summary>
    public static AnimoSystemStates SystemState => Instance ? Instance.State : 0;
    public static AgentModelManager ModelManager { get; private set; }

    private static string DatabasePath => Path.Combine(Application.persistentDataPath, "Database");
    
    private AnimoDatabase _database;
    
    [SerializeField, ReadOnly]
    private AnimoSystemStates State;
    
    public async void Awake()
    {
        // A duplicate destroys its whole GameObject and returns before touching Instance, so the
        // first instance keeps the static slot.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(this);
        Application.targetFrameRate = 60;

        try
        {
            State = AnimoSystemStates.Uninitialized;
            // InitializeInternal also sets State while it runs, such as InitializingAnalytics; the
            // returned value is written back as the final state.
            State = await InitializeInternal();


            // Uninstalled outside build index 0 means the scene was entered without the install
            // step offered on the first scene.
            if (State == AnimoSystemStates.Uninstalled && SceneManager.GetActiveScene().buildIndex != 0)
            {
                Debug.LogError("Runtime not installed! Play from the loading scene first!");
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // Any exception thrown out of InitializeInternal, including the missing Prefab Library
            // case, ends up as FailedInitialization.
            State = AnimoSystemStates.FailedInitialization;
        }
    }

    /// <summary>
    /// Being async void, this method's exceptions cannot be caught by the caller; the precondition
    /// is State == Uninstalled, and every phase other than Done sets FailedInitialization before
    /// throwing.
    /// </summary>
    public async void Install()
    {
        if (State != AnimoSystemStates.Uninstalled) throw new Exception("System Not Ready For Install");
        State = AnimoSystemStates.Installing;
        var phase = await RuntimeTrainerInstaller.Initialize();
        if (phase != SetupPhase.Done)
        {
            State = AnimoSystemStates.FailedInitialization;
            throw new Exception("Failed To Install");
        }
        State = AnimoSystemStates.Complete;
    }

    /// <summary>
    /// Returns null instead of throwing on a read failure, so InitializeInternal can report
    /// BadDatabase and leave the object usable.
    /// </summary>
    private AnimoDatabase InitDatabase()
    {
        var newDatabase = new AnimoDatabase(DatabasePath);
        try
        {
            newDatabase.Initialize();
        }
        catch (Exception e)
        {
            Debug.LogError("Could not initialize Database due to file read error.");
            Debug.LogException(e);
            return null;
        }

        return newDatabase;
    }
    
    [MustUseReturnValue]
    private async Task<AnimoSystemStates> InitializeInternal()
    {
        // A missing save version stops startup as BadDatabase before the database is opened.
        if (CommonSaveData.LoadVersion() == null)
        {
            State = AnimoSystemStates.BadDatabase;
            return State;
        }
        
        if (Library == null) throw new Exception("Could not load Prefab Library");
        
        _database = InitDatabase();

        if (_database == null)
        {
            State = AnimoSystemStates.BadDatabase;
            return State;
        }

        try
        {
            // Pruning failure is only a warning; startup continues with the unpruned database.
            PruneDatabase();
        }
        catch (Exception e)
        {
            Debug.LogWarning("Could Not Prune Database Due to error\n" + e);
        }
        
        CreateDefaultData();

        
        State = AnimoSystemStates.InitializingAnalytics;

        //Analytics

        try
        {
            // Analytics failure is logged and does not stop startup.
            await AnalyticsManager.Initialize();
        }
        catch (Exception e)
        {
            Debug.LogError("Analytics Failed to Initialize");
            Debug.LogException(e);
        }
        
        CommonSaveData.WriteToDiskIfNecessary();

        TrainingSessionManager.Initialize(Library.CloudCount);
        // Database here goes through Instance, which Awake has already set; only inserts reach
        // analytics, as filtered in OnCheckpointModification.
        Database.Checkpoints.TableModified += OnCheckpointModification;

        ModelManager = new AgentModelManager(Database);

        var isInstalled = await RuntimeTrainerInstaller.IsInstalledAsync();
        if (isInstalled)
        {
            Debug.Log("Trainer Install: Already Installed");
            State = AnimoSystemStates.Complete;
            return State;
        }
        
        State = AnimoSystemStates.Uninstalled;
        return State;
    }

    private static void OnCheckpointModification(CheckpointData data, ModificationType modificationType)
    {
        if(modificationType == ModificationType.Insert)
            Analytics.CheckpointAdded(data);
    }

    /// <summary>
    /// Sessions are killed before the database and save data are cleared, and defaults are then
    /// reseeded so the library's characters and islands exist again.
    /// </summary>
    public static void ClearSaveData()
    {
        TrainingSessionManager.KillAll();
        Database.Clear();
        CommonSaveData.Clear();
        CreateDefaultData();
    }

    /// <summary>
    /// Character names are written only when none is stored, so a player-chosen name survives. The
    /// Spark unlock and the LastUnlockedItem reset sit inside the loop, so they run once per
    /// character and not at all if the library lists no characters.
    /// </summary>
    public static void CreateDefaultData()
    {
        PrefabLibrary library = Library;
        foreach (CharacterAsset characterAsset in library.Characters)
        {
            int characterId = characterAsset.Id;
            if (CommonSaveData.GetCharacterName(characterId) == null)
            {
                CommonSaveData.SetCharacterName(characterId, characterAsset.AutonimoName);
            }

            CommonSaveData.SetItemUnlocked(new ItemVariantId(TypeIds.Spark), true, false);
            CommonSaveData.LastUnlockedItem = null;
        }

        library.MainIsland.GetOrCreateLevel();
        library.TutorialIsland.GetOrCreateLevel(true);

        CommonSaveData.SetCharacterUnlocked(library.IntroCharacter.Id, true);
    }

    private void Update()
    {
        // Save data is flushed only after startup reaches Complete, so a partial startup never
        // writes.
        if (State == AnimoSystemStates.Complete)
            CommonSaveData.WriteToDiskIfNecessary();

        // While the cheat flag is on, every unlock is reapplied on every frame.
        if (CheatCodes.UnlockEverything)
        {
            CommonSaveData.UnlockAllItems();
            CommonSaveData.UnlockAllCharacters();
            CommonSaveData.UnlockAllCosmetics();
            CommonSaveData.WatchAllCinematics();
            CommonSaveData.VisitAllIslands();
        }
    }

    public void OnApplicationQuit()
    {
        // Shutdown is skipped unless startup completed, since ModelManager is only created late in
        // InitializeInternal.
        if (State != AnimoSystemStates.Complete) return;
        if (LevelManager.Instance != null)
            LevelManager.Instance.CloseCurrent();
        
        TrainingSessionManager.KillAll();
        CommonSaveData.Close();
        ModelManager.Dispose();
    }

    /// <summary>
    /// Each agent is validated and then written back through Update, so whatever Validate changes
    /// is stored.
    /// </summary>
    public void PruneDatabase()
    {
        AnimoDatabase database = Database;
        foreach (AgentData agent in database.Agents)
        {
            database.Agents.Validate(agent);
            database.Agents.Update(agent);
        }
    }
}
