/*
 * Builds every path the database uses from one root. Agents/<id>/ holds AgentData.json,
 * model.onnx, checkpoint.pt, a CheckpointHistory folder of <timestamp>.json records and
 * SavedBrains/<sessionId>/ copies, while Levels/<levelId>.json holds each level. The path methods
 * only combine strings; Initialize is the one member that touches the disk.
 */
using System.IO;

namespace BrivoRo.Animo.Data.Database {
    public class AnimoFilePaths {
        public const string ModelFileName = "model.onnx";
        public const string CheckpointFileName = "checkpoint.pt";
        const string AgentDataFileName = "AgentData.json";
        
        public readonly string DatabaseDirectory;
        public readonly string AgentsDirectory;
        public readonly string LevelsDirectory;

        public AnimoFilePaths(string databaseDirectory) {
            // A relative root is resolved once against the current working directory, so a later
            // change of that directory does not move the database.
            DatabaseDirectory = Path.GetFullPath(databaseDirectory);
            AgentsDirectory = Path.Combine(DatabaseDirectory, "Agents");
            LevelsDirectory = Path.Combine(DatabaseDirectory, "Levels");
        }
        
        /// <summary>
        /// Can be called repeatedly, since CreateDirectory on an existing folder does nothing.
        /// </summary>
        public void Initialize() {
            Directory.CreateDirectory(DatabaseDirectory);
            Directory.CreateDirectory(AgentsDirectory);
            Directory.CreateDirectory(LevelsDirectory);
        }

        // --------
        // AGENTS
        // --------
        
        public string GetAgentDirectory(int agentId) => Path.Combine(AgentsDirectory, agentId.ToString());
        
        public string GetAgentDataFilePath(int agentId) => Path.Combine(GetAgentDirectory(agentId), AgentDataFileName);
        
        public string GetAgentCheckpointFilePath(int agentId) => Path.Combine(GetAgentDirectory(agentId), CheckpointFileName);
        
        public string GetAgentModelFilePath(int agentId) => Path.Combine(GetAgentDirectory(agentId), ModelFileName);

        public string GetAgentCheckpointsDirectory(int agentId) => Path.Combine(GetAgentDirectory(agentId), "CheckpointHistory");

        public string GetSavedBrainsDirectory(int agentId) => Path.Combine(GetAgentDirectory(agentId), "SavedBrains");

        public string GetSessionSavedBrainsDirectory(int agentId, string sessionId) => Path.Combine(GetSavedBrainsDirectory(agentId), sessionId);

        /// <summary>
        /// For agent 7 and timestamp 123, this gives Agents/7/CheckpointHistory/123.json under the
        /// root.
        /// </summary>
        public string GetCheckpointDataPath(int agentId, long timestamp) => Path.Combine(GetAgentCheckpointsDirectory(agentId), $"{timestamp}.json");
        
        // --------
        // LEVELS
        // --------
        
        public string GetLevelFilePath(string levelId) => Path.Combine(LevelsDirectory, levelId + ".json");
    }
}
