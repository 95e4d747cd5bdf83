/*
 * Keeps agents, their checkpoint records and levels in three in-memory tables and mirrors changes
 * to JSON files under the database folder. Tables report changes through notifiers, and a batch of
 * them arrives at OnNotifierFlushed, which writes or deletes the matching file and then hands each
 * change back to its table. Initialize walks the Agents and Levels folders to fill the tables.
 * Last-write times kept per agent and level let a repeat call skip files that have not changed.
 * Model and checkpoint binaries bypass the tables and are read and written directly by the file
 * access methods at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BrivoRo.Animo.Data.Database.Internal;
using BrivoRo.Animo.Data.Database.Tables;
using BrivoRo.Animo.Tools;
using UnityEngine;

namespace BrivoRo.Animo.Data.Database {
    /// <summary>
    /// This class is a MEMORY CACHE utility class that provides similar functionality to a traditional database's ORM where
    /// objects are read from a source, cached in memory as needed, and can automatically be updated on save.
    /// 
    /// Note all files are text-based and are freely editable.
    /// 
    /// ALL interactions with Animo SHOULD go through this class.
    /// Accessing the file system directly does not provide benefits such as data updates and queries.
    /// </summary>
    
    public class AnimoDatabase {
        public const int MaximumSavedBrainCount = 10;
        private readonly DatabaseNotifier _notifier;

        //------------------------------
        // DATA MANAGEMENT
        //------------------------------

        public readonly AnimoFilePaths Paths;
        public CheckpointTable Checkpoints { get; }
        public AgentTable Agents { get; }
        public LevelTable Levels { get; }

        private string DatabaseDirectory => Paths.DatabaseDirectory;
        /// <summary>
        /// Current time as whole seconds since the Unix epoch, in UTC.
        /// </summary>
        public static long NowTimestamp => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public AnimoDatabase(string basePath) : this(new AnimoFilePaths(basePath)) { }
        /// <summary>
        /// Last-write time, in UTC ticks, of each agent's data file as last read or written here. A
        /// matching value means the file on disk needs no re-read.
        /// </summary>
        private readonly Dictionary<int, long> _agentModTimes = new();
        /// <summary>
        /// The same record for level files, keyed by level id.
        /// </summary>
        private readonly Dictionary<string, long> _levelModTimes = new();
        
        /// <summary>
        /// Tables are built after Paths is set, and each receives this database so it can reach the
        /// other tables. Nothing is read from disk until Initialize runs.
        /// </summary>
        public AnimoDatabase(AnimoFilePaths paths) {
            _notifier = new DatabaseNotifier(this);
            Paths = paths;
            Agents = new AgentTable(this);
            Checkpoints = new CheckpointTable(this);
            Levels = new LevelTable(this);
        }

        /// <summary>
        /// Each call makes a new ModificationNotifier that shares the single DatabaseNotifier and
        /// is optionally tied to a table.
        /// </summary>
        internal ModificationNotifier GetNotifier(ITable table = default) => new ModificationNotifier(_notifier, table);
        internal void OnNotifierFlushed(List<Modification> modifications) => OnModification(modifications);

        
        /// <summary>
        /// Runs in two passes. First, every change is applied to disk; an exception from one change
        /// is logged so the rest still run. Only then is each change handed to its table, so table
        /// handlers run after the disk work; changes without a table are skipped in that second
        /// pass.
        /// </summary>
        private void OnModification(List<Modification> pendingNotifications) {
            foreach (var modification in pendingNotifications) {
                try {
                    OnModification(modification);
                } catch (Exception e) {
                    AnimoLogger.LogException(e);
                }
            }
            foreach (var modification in pendingNotifications) modification.Table?.OnModification(modification.Item, modification.ModificationType);
        }

        /// <summary>
        /// Insert, Update and Replace all rewrite the item's whole file, while Delete removes it.
        /// The item's runtime type picks the file kind, and any other type throws, which the batch
        /// caller logs.
        /// </summary>
        private void OnModification(Modification modification) {
            switch (modification.ModificationType) {
                case ModificationType.Insert:
                case ModificationType.Update:
                case ModificationType.Replace:
                    switch (modification.Item) {
                        case AgentData agentData: WriteAgentToDisk(agentData); break;
                        case CheckpointData cp: WriteCheckpointToDisk(cp); break;
                        case LevelData levelData: WriteLevelToDisk(levelData); break;
                        default: throw new ArgumentOutOfRangeException("item");
                    }
                    break;
                case ModificationType.Delete:
                    switch (modification.Item) {
                        case AgentData agentData: DeleteAgentFromDisk(agentData); break;
                        case CheckpointData cp: DeleteCheckpointFromDisk(cp); break;
                        case LevelData level: DeleteLevelFromDisk(level); break;
                        default: throw new ArgumentOutOfRangeException("item");
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(modification.ModificationType), modification.ModificationType, null);
            }
        }

        // Reads in the agents and levels from the data on disk
        public void Initialize() {
            AnimoLogger.Log($"Initializing agent database from: {Paths.DatabaseDirectory}");

            // Creates the database, Agents and Levels folders first, so the enumerations below
            // work on a fresh path.
            Paths.Initialize();
            var agentsDir = new DirectoryInfo(Paths.AgentsDirectory);
            var levelsDir = new DirectoryInfo(Paths.LevelsDirectory);
            
            // Agent folders are named by numeric id. Folders whose names don't parse as int, such
            // as "7a", are ignored.
            foreach (var directory in agentsDir.EnumerateDirectories()) {
                string filename = directory.Name;
                if (!int.TryParse(filename, out int agentId)) continue;
                ReadAgentFromDisk(agentId);
            }

            // Every file in Levels is taken as a level, with its id being the name without
            // extension, so Levels/forest.json gives id "forest".
            foreach (var file in levelsDir.EnumerateFiles()) {
                string levelId = Path.GetFileNameWithoutExtension(file.FullName);
                ReadLevelFromDisk(levelId);
            }
        }

        // Clears the current database and deletes all data from disk
        public void Clear() {
            // Removes the whole folder tree recursively before emptying the tables, then recreates
            // the empty folders so later writes have somewhere to go.
            Directory.Delete(DatabaseDirectory, true);
            Checkpoints.Clear();
            Agents.Clear();
            Levels.Clear();
            Paths.Initialize();
        }
        
        //------------------------------
        // AGENTS
        //------------------------------

        private void DeleteAgentFromDisk(AgentData agent) {
            // Deletes the agent's folder recursively, taking its data file, model, checkpoint,
            // history and saved brains with it.
            var directory = new DirectoryInfo(Paths.GetAgentDirectory(agent.Id));
            if (directory.Exists)
                directory.Delete(true);
            // Dropping the recorded time means a later file at the same id is read again.
            _agentModTimes.Remove(agent.Id);
        }

        private void WriteAgentToDisk(AgentData agent) {
            if (agent == null) throw new Exception("Could not find agent to write.");
            // CreateDirectory does nothing if the folder exists, so a first save also creates the
            // folder.
            Directory.CreateDirectory(Paths.GetAgentDirectory(agent.Id));
            string path = Paths.GetAgentDataFilePath(agent.Id);
            string json = JsonConvert.SerializeObject(agent, SerializerSettings);
            File.WriteAllText(path, json);
            // Recording the new write time stops a following Initialize from reading back the file
            // that was just written.
            _agentModTimes[agent.Id] = File.GetLastWriteTimeUtc(path).Ticks;
        }

        private void ReadAgentFromDisk(int agentId) {
            var path = Paths.GetAgentDataFilePath(agentId);
            // A folder without its data file holds no agent.
            if (!File.Exists(path))
                return;
            // An unknown id yields 0 ticks, so a first read goes ahead.
            _agentModTimes.TryGetValue(agentId, out long lastWriteTicks);
            long ticks = File.GetLastWriteTimeUtc(path).Ticks;
            if (ticks == lastWriteTicks)
                return;

            // The notifier scope stays open until the method returns, covering the agent update
            // and the checkpoint loads below.
            using var notifier = GetNotifier();
            _agentModTimes[agentId] = ticks;

            string json = File.ReadAllText(path);
            
            // An agent already in the table is filled in place, so existing references to it see
            // the new values; otherwise a new object is created. Because of SerializerSettings,
            // lists in the file replace the object's lists instead of being appended to.
            var data = Agents.Get(agentId);
            if (data == null) 
                data = JsonConvert.DeserializeObject<AgentData>(json, SerializerSettings);
            else
                JsonConvert.PopulateObject(json, data, SerializerSettings);
            
            // A file holding JSON null deserializes to null, and then nothing is stored.
            if (data == null)
                return;
            Agents.Update(data);

            var cpDirectory = Paths.GetAgentCheckpointsDirectory(agentId);
            if (Directory.Exists(cpDirectory)) {
                var filepaths = Directory.EnumerateFiles(cpDirectory);
                foreach (string filepath in filepaths) {
                    var filename = Path.GetFileNameWithoutExtension(filepath);
                    // History files are named by timestamp, e.g. 123.json; other names are
                    // skipped.
                    if (!long.TryParse(filename, out long timestamp)) continue;
                    TryLoadCheckpoint(agentId, timestamp);
                }
            }
        }

        /// <summary>
        /// Checkpoints already in the table are left alone, since CheckpointTable.Update throws on
        /// an existing id.
        /// </summary>
        void TryLoadCheckpoint(int agentId, long timestamp) {
            var cp = Checkpoints.Get(agentId, timestamp);
            if (cp != null)
                return;
            var data = ReadCheckpointFromDisk(agentId, timestamp);
            if (data == null)
                return;
            Checkpoints.Update(data);
        }

        /// <summary>
        /// Returns null when the history file is missing.
        /// </summary>
        private CheckpointData ReadCheckpointFromDisk(int agentId, long timestamp) {
            string path = Paths.GetCheckpointDataPath(agentId, timestamp);
            if (!File.Exists(path)) {
                return null;
            }
            
            string json = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<CheckpointData>(json, SerializerSettings);
        }

        private void WriteCheckpointToDisk(CheckpointData cp) {
            if (cp == null) throw new Exception("Could not find agent to write.");
            string path = Paths.GetCheckpointDataPath(cp.AgentId, cp.Timestamp);
            // Creates the CheckpointHistory folder on first use.
            Directory.CreateDirectory(Directory.GetParent(path).FullName);
            string json = JsonConvert.SerializeObject(cp, SerializerSettings);
            File.WriteAllText(path, json);
        }
        private void DeleteCheckpointFromDisk(CheckpointData cp) {
            string path = Paths.GetCheckpointDataPath(cp.AgentId, cp.Timestamp);
            if (File.Exists(path))
                File.Delete(path);
        }
        
        //------------------------------
        // LEVELS
        //------------------------------

        private void ReadLevelFromDisk(string levelId) {
            // Ids come from the folder listing in Initialize, so no existence check is made here.
            var path = Paths.GetLevelFilePath(levelId);
            _levelModTimes.TryGetValue(levelId, out long lastWriteTicks);
            long ticks = File.GetLastWriteTimeUtc(path).Ticks;
            if (ticks == lastWriteTicks)
                return;

            _levelModTimes[levelId] = ticks;
            string json = File.ReadAllText(path);
            // The same in-place fill or fresh object as for agents, with lists replaced rather
            // than merged.
            var levelData = Levels.Get(levelId);
            if (levelData == null) 
                levelData = JsonConvert.DeserializeObject<LevelData>(json, SerializerSettings);
            else
                JsonConvert.PopulateObject(json, levelData, SerializerSettings);
            
            if (levelData == null)
                return;
            Levels.Update(levelData);
        }
        private void WriteLevelToDisk(LevelData levelData) {
            if (levelData == null) throw new Exception("Could not find agent to write.");
            var path = Paths.GetLevelFilePath(levelData.Id);
            string json = JsonConvert.SerializeObject(levelData, SerializerSettings);
            File.WriteAllText(path, json);
            // Recorded as for agents, so the next Initialize skips this file.
            _levelModTimes[levelData.Id] = File.GetLastWriteTimeUtc(path).Ticks;
        }

        private void DeleteLevelFromDisk(LevelData level) {
            string path = Paths.GetLevelFilePath(level.Id);
            if (File.Exists(path))
                File.Delete(path);
        }

        //------------------------------
        // DIRECT FILE ACCESS API
        //------------------------------

        /// <summary>
        /// Loads the raw bytes of the model file of an agent.
        /// </summary>
        [SuppressMessage("ReSharper", "ConvertIfStatementToNullCoalescingAssignment")]
        public byte[] LoadRawModel(int agentId) {
            string modelPath = Paths.GetAgentModelFilePath(agentId);
            // Returns null, with a logged warning, when the model file is absent.
            if (modelPath == null)
                return null;
            
            if (File.Exists(modelPath))
                return File.ReadAllBytes(modelPath);
            AnimoLogger.LogWarning($"Missing Checkpoint for agent: {agentId}");
            return null;
        }

        /// <summary>
        /// Reads the agent's current training checkpoint file, returning null with a warning when
        /// it is absent.
        /// </summary>
        public byte[] LoadRawCheckpoint(int agentId) {
            string checkpointPath = Paths.GetAgentCheckpointFilePath(agentId);
            if (checkpointPath == null)
                return null;
            
            if (File.Exists(checkpointPath))
                return File.ReadAllBytes(checkpointPath);
            AnimoLogger.LogWarning($"Missing Checkpoint for agent: {agentId}");
            return null;
        }

        /// <summary>
        /// Updates the model files for an agent on disk, raising a notification that the Agent has a new checkpoint.
        /// </summary>
        public async Task UpdateAgentModel(CheckpointData checkpointData, byte[] cpBytes, byte[] modelBytes) {
            // The agent must already be in the table; otherwise it throws before anything is
            // written.
            var agentData = Agents.Get(checkpointData.AgentId);
            if (agentData == null)
                throw new Exception("Agent Not Found");
            string modelPath = Paths.GetAgentModelFilePath(agentData.Id);
            string checkpointPath = Paths.GetAgentCheckpointFilePath(agentData.Id);
            
            // Both binaries are written before any record changes, so the tables only point at a
            // checkpoint once its files are on disk. WriteAllBytesAsync does not create folders,
            // so the agent folder must already exist.
            await File.WriteAllBytesAsync(checkpointPath, cpBytes);
            await File.WriteAllBytesAsync(modelPath, modelBytes);
            // The agent's selection changes in memory first. CheckpointTable.Update then requires
            // the agent in the table and throws if this checkpoint id is already stored.
            // Agents.Update comes last and saves the changed agent record.
            agentData.AddAndSelectCheckpoint(checkpointData);
            Checkpoints.Update(checkpointData);
            Agents.Update(agentData);
            Debug.Log($"Wrote agent model to {modelPath}");
        }

        public void SaveHistoricModelIfNecessary(int agentId) {
            var agent = Agents.Get(agentId);
            if (agent == null) 
                throw new Exception("Agent Not found");
            if (agent.SelectedCheckpointTimestamp == 0) { // Loaded the default agent, not a saved one
                return;
            }

            var checkpoint = Checkpoints.Get(agentId, agent.SelectedCheckpointTimestamp);
            // Without the checkpoint's record or its session there is no folder to copy into.
            string sessionId = checkpoint?.TrainingSessionId;
            if (sessionId == null)
                return;
            // Copies go to SavedBrains/<sessionId> under the agent's folder, which is created on
            // first use.
            string sessionDirectory = Paths.GetSessionSavedBrainsDirectory(agentId, sessionId);
            if (!Directory.Exists(sessionDirectory))
                Directory.CreateDirectory(sessionDirectory);
            string destinationModel = Path.Combine(sessionDirectory, "model.onnx");
            string destinationCheckpoint = Path.Combine(sessionDirectory, AnimoFilePaths.CheckpointFileName);

            // The sources are the agent's current model and checkpoint files, and File.Copy throws
            // if either is missing.
            string sourceModel = Paths.GetAgentModelFilePath(agentId);
            string sourceCheckpoint = Paths.GetAgentCheckpointFilePath(agentId);
            // A model this session already holds is replaced by the current one.
            File.Copy(sourceModel, destinationModel, true);
            File.Copy(sourceCheckpoint, destinationCheckpoint, true);
        }
        
        /// <summary>
        /// Deletes the model files, resets the sensor configs to defaults and the agent to live mode
        /// (no checkpoint), and saves the agent record.
        /// </summary>
        public void DeleteAgentBrain(int agentId) {
            string modelPath = Paths.GetAgentModelFilePath(agentId);
            string cpPath = Paths.GetAgentCheckpointFilePath(agentId);

            var agent = Agents.Get(agentId);
            // Sensor configs and the selected timestamp are reset before the files are removed. A
            // timestamp of 0 is the value SaveHistoricModelIfNecessary treats as the default
            // agent.
            agent.SensorConfigs = DefaultAnimoSensorConfigs.GetDefaultSensorConfigs(agentId);
            agent.SelectedCheckpointTimestamp = 0;

            File.Delete(modelPath);
            File.Delete(cpPath);
            // Saving the agent last writes the reset record through the usual change path.
            Agents.Update(agent);
        }
        
        /// <summary>
        /// Replace makes PopulateObject swap in new lists and objects from the JSON rather than
        /// merge into the existing ones, so repeated re-reads do not duplicate list entries.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings() {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };
        
    }
}
