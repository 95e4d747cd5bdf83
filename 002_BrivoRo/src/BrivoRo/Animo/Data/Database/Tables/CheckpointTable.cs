/*
 * Stores checkpoint records keyed by agent id and timestamp, plus two indexes, one by agent and
 * one by training session, each a set sorted by checkpoint id. Update and Delete keep both indexes
 * in step with the base table. Each query walks one index in that order, adds matches to an
 * optional list and returns the count. Records with agent id 0 are not indexed by agent, and those
 * with a null or empty session are not indexed by session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Data.Database.Tables {
    public class CheckpointTable : Table<CheckpointId, CheckpointData> {
        AgentTable AgentTable => Database.Agents;
        /// <summary>
        /// Orders and matches checkpoints by Id alone, so a set treats two records with the same id
        /// as one.
        /// </summary>
        private static readonly Comparer<CheckpointData> CheckpointComparer = Comparer<CheckpointData>.Create(
            (a, b) => a.Id.CompareTo(b.Id)
        );
        /// <summary>
        /// Index keys are removed when their set empties, so a present key always has at least one
        /// checkpoint.
        /// </summary>
        private readonly Dictionary<int, SortedSet<CheckpointData>> _checkpointsByAgent = new();
        private readonly Dictionary<string, SortedSet<CheckpointData>> _checkpointsBySession = new();
        
        public CheckpointTable(AnimoDatabase database) : base(database) { }
        
        public CheckpointData Get(int agentId, long checkpointTimestamp) => Get(new CheckpointId(agentId, checkpointTimestamp));
        public CheckpointData Get(CheckpointId? id) => id == null ? null : base.Get(id.Value);

        /// <summary>
        /// The agent must exist and the id must be new; otherwise it throws before anything is
        /// stored. The base update runs before the indexes change.
        /// </summary>
        public override CheckpointData Update(CheckpointData cp) {
            using var notifier = GetNotifier();
            var agent = AgentTable.Get(cp.AgentId);
            if (agent == null)
                throw new ArgumentException("Checkpoint Agent not found");
            var existing = Get(cp.Id);
            if (existing != null)
                throw new Exception("Checkpoint already exists. Delete first if replacing");
            base.Update(cp);
            if (cp.AgentId != default) 
                AddToCache(_checkpointsByAgent, cp.AgentId, cp);
            if (!string.IsNullOrEmpty(cp.TrainingSessionId)) 
                AddToCache(_checkpointsBySession, cp.TrainingSessionId, cp);
            return cp;
        }

        public override CheckpointData Delete(CheckpointId checkpointId) {
            using var notifier = GetNotifier();
            // The indexes are only touched when the base table held the record; a missing id
            // returns null.
            var data = base.Delete(checkpointId);
            if (data == null)
                return null;
            if (data.AgentId != default) 
                RemoveFromCache(_checkpointsByAgent, data.AgentId, data);
            if (!string.IsNullOrEmpty(data.TrainingSessionId)) 
                RemoveFromCache(_checkpointsBySession, data.TrainingSessionId, data);
            return data;
        }

        public override void Clear() {
            using var notifier = GetNotifier();
            base.Clear();
            _checkpointsByAgent.Clear();
            _checkpointsBySession.Clear();
        }

        /// <summary>
        /// Walks the agent's checkpoints in id order and counts each change of session, so sessions
        /// A, A, B, A give A, B, A and a count of 3.
        /// </summary>
        public int GetAgentSessions(int agentId, [CanBeNull] List<string> outList) {
            if (!_checkpointsByAgent.ContainsKey(agentId))
                return 0;
            int numFound = 0;
            string seen = null;
            foreach (var cp in _checkpointsByAgent[agentId]) {
                if (cp.TrainingSessionId == seen)
                    continue;
                seen = cp.TrainingSessionId;
                outList?.Add(cp.TrainingSessionId);
                numFound++;
            }
            return numFound;
        }
        
        public int GetSessionCheckpoints(string sessionId, [CanBeNull] List<CheckpointData> outList) {
            if (sessionId == null) // Fix a bug where I forgot to initialize session id for previous checkpoints
                return 0;
            if (!_checkpointsBySession.ContainsKey(sessionId))
                return 0;
            int numFound = 0;
            foreach (var cp in _checkpointsBySession[sessionId]) {
                outList?.Add(cp);
                numFound++;
            }
            return numFound;
        }
        public int GetAgentCheckpoints(int agentId, [CanBeNull] List<CheckpointData> outList) {
            if (!_checkpointsByAgent.ContainsKey(agentId))
                return 0;
            int numFound = 0;
            foreach (var cp in _checkpointsByAgent[agentId]) {
                outList?.Add(cp);
                numFound++;
            }
            return numFound;
        }
        

        /// <summary>
        /// Filters the session's set by agent, so the work grows with every agent's checkpoints in
        /// that session.
        /// </summary>
        public int GetAgentCheckpointsForSession(int agentId, string sessionId, [CanBeNull] List<CheckpointData> outList) {
            if (sessionId == null) // Fix a bug where I forgot to initialize session id for previous checkpoints
                return 0;
            if (!_checkpointsBySession.ContainsKey(sessionId))
                return 0;
            int numFound = 0;
            foreach (var cp in _checkpointsBySession[sessionId]) {
                if (cp.AgentId != agentId)
                    continue;
                outList?.Add(cp);
                numFound++;
            }
            return numFound;
        }

        /// <summary>
        /// Walks backward from the highest id while the session matches that of the last
        /// checkpoint, so the order A, A, B, B returns the two B records, latest first.
        /// </summary>
        public int GetAgentCheckpointsForLastSession(int agentId, [CanBeNull] List<CheckpointData> outList) {
            if (!_checkpointsByAgent.ContainsKey(agentId))
                return 0;
            int numFound = 0;
            string sessionId = null;
            foreach (var cp in _checkpointsByAgent[agentId].Reverse()) {
                sessionId ??= cp.TrainingSessionId;
                if (cp.TrainingSessionId != sessionId)
                    break;
                outList?.Add(cp);
                numFound++;
            }
            return numFound;
        }

        /// <summary>
        /// Returns the session of the agent's highest-id checkpoint, or null if the agent has none.
        /// </summary>
        public string GetLastSessionForAgent(int agentId) {
            if (!_checkpointsByAgent.ContainsKey(agentId))
                return null;
            return _checkpointsByAgent[agentId].LastOrDefault()?.TrainingSessionId;
        }

        /// <summary>
        /// Counts reward functions, not checkpoints.
        /// </summary>
        public int GetAgentRewardsForSession(string sessionId, int agentId, [CanBeNull] List<RewardFunction> outRewards) {
            if (sessionId == null) // Fix a bug where I forgot to initialize session id for previous checkpoints
                return 0;
            if (!_checkpointsBySession.ContainsKey(sessionId))
                return 0;
            int numFound = 0;
            foreach (var cp in _checkpointsBySession[sessionId]) {
                if (cp.AgentId != agentId)
                    continue;
                foreach (var rf in cp.RewardFunctions) {
                    numFound++;
                    outRewards?.Add(rf);
                }
                break; // Rewards always the same for a given checkpoint
            }
            return numFound;
        }

        public bool AgentHasCheckpointsForSession(int agentId, string sessionId) {
            if (sessionId == null) // Fix a bug where I forgot to initialize session id for previous checkpoints
                return false;
            if (!_checkpointsBySession.ContainsKey(sessionId))
                return false;
            // Walks from the end and stops at the first match.
            foreach (var cp in _checkpointsBySession[sessionId].Reverse()) {
                if (cp.AgentId == agentId)
                    return true;
            }
            return false;
        }

        protected override CheckpointId GetId(CheckpointData value) => value.Id;

        /// <summary>
        /// Ids are gathered first and deleted afterwards, so Items is not changed while it is being
        /// enumerated. Each Delete also updates the indexes.
        /// </summary>
        public void DeleteAgentCheckpoints(int id) {
            using var toDelete = PooledList<CheckpointId>.Acquire();
            foreach (var checkpoint in Items.Values) 
                if (checkpoint.AgentId == id)
                    toDelete.List.Add(checkpoint.Id);
            foreach (var cpId in toDelete.List) 
                Delete(cpId);
        } 
            
        /// <summary>
        /// Creates the key's sorted set on first use.
        /// </summary>
        static void AddToCache<TKey>(Dictionary<TKey, SortedSet<CheckpointData>> cache, TKey key, CheckpointData value) {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            var keySet = cache.TryGetValue(key, out var set) ? set : null;
            keySet ??= cache[key] = new SortedSet<CheckpointData>(CheckpointComparer);
            keySet.Add(value);
        }

        /// <summary>
        /// SortedSet removal matches through the comparer, so a different instance with the same id
        /// is also removed.
        /// </summary>
        static void RemoveFromCache<TKey>(Dictionary<TKey, SortedSet<CheckpointData>> cache, TKey key, CheckpointData value) {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (!cache.TryGetValue(key, out var set))
                return;
            set.Remove(value);
            if (set.Count == 0)
                cache.Remove(key);
        }
    }
}
