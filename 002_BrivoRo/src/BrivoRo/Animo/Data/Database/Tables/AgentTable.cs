/*
 * Table of agent records keyed by id, where deleting an agent also removes its checkpoint records.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Data.Database.Tables {
    public class AgentTable : Table<int, AgentData> {
         CheckpointTable Checkpoints => Database.Checkpoints;

        public AgentTable(AnimoDatabase database) : base(database) { }

        public override void Validate(AgentData agentData) {
            // After validation, CurrentRewards is never null.
            agentData.CurrentRewards ??= new List<RewardFunction>();
        }

        public AgentData Get(int? id) => id == null ? null : base.Get(id.Value);
        protected override int GetId(AgentData value) => value.Id;

        /// <summary>
        /// One notifier spans the agent delete and the checkpoint deletes. The extra delete at
        /// timestamp 0 removes a record under that id if one exists, and otherwise returns null.
        /// </summary>
        public override AgentData Delete(int id) {
            using var notifier = GetNotifier();
            var deleted = base.Delete(id);
            Checkpoints.DeleteAgentCheckpoints(id);
            Checkpoints.Delete(new CheckpointId(id, 0));
            return deleted;
        }
    }
}
