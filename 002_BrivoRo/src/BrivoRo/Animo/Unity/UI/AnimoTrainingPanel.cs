/*
 * Drives the panel for the selected agent's current training. It picks the session: the live one
 * from the training manager, or else the last one recorded in checkpoints. It decides whether
 * rewards are editable, hidden or locked, and feeds the graph and the reward list each frame.
 * Reward list edits are written into the agent's CurrentRewards and saved through Agents.Update.
 */
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Rewards;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class AnimoTrainingPanel : AnimoPanelElement
    {
        [Header("References")] 
        
        public TrainingGraph TrainingGraph;
        public RewardList RewardList;
        
        [Header("Animator")]
        
        [AnimatorParameter] public int Anim_RewardEditMode;
        
        [Header("State")]
        
        public RewardEditMode Mode;
        
        public int? AgentId;
        public string SessionId;

        public bool IsShowingTrainingGraph;

        private AnimoDatabase _db => AnimoSystem.Database;
        private TrainingSessionManager _tsm => TrainingSessionManager.Instance;
        private AnimoUI _ui => AnimoUI.Instance;
        
        protected override void Awake()
        {
            base.Awake();
            RewardList.RewardAdded += OnRewardAdded;
            RewardList.RewardEdited += OnRewardEdited;
            RewardList.RewardRemoved += OnRewardRemoved;
        }

        protected override void Update()
        {
            base.Update();

            AgentId = _ui.SelectedCharacterId;
            if (AgentId != null)
            {
                // A live session takes priority; the last recorded session is used only when the
                // agent is not in one.
                SessionId = _tsm.GetSessionWithAgent(AgentId);
                if (SessionId == null) SessionId = _db.Checkpoints.GetLastSessionForAgent(AgentId.Value);
            }
            else
            {
                SessionId = null;
            }

            var agent = AgentId != null ? _db.Agents.Get(AgentId) : null;
            var isAgentTraining = AgentId != null ? _tsm.IsAgentTraining(AgentId) : false; // could be training elsewhere
            // Only the second part of the agent's location is used, compared with the index the
            // training cloud is showing.
            var cloudModeIndex = AgentId == null ? null : LevelManager.GetAgentLocation(AgentId.Value).Item2;
            var isCloudModeActiveCharacter = LevelManager.Mode == LevelManagerModes.TrainingCloud
                                             && cloudModeIndex == LevelManager.TrainingCloud.CurrentIndex;
            
            // Rewards can be edited only for the active cloud character while it is not training;
            // while it trains they are locked, and for any other character the editor is hidden.
            Mode = (isCloudModeActiveCharacter && agent != null) ? (isAgentTraining ? RewardEditMode.Lock : RewardEditMode.Edit) : RewardEditMode.None;
            // The graph shows while the agent trains or whenever some session exists for it.
            IsShowingTrainingGraph = isAgentTraining || SessionId != null;
            
            Animator.TrySetInteger(Anim_RewardEditMode, (int)Mode);
            
            UpdateTrainingGraph();
            UpdateRewardList();
        }

        private void UpdateTrainingGraph()
        {
            TrainingGraph.SessionId = SessionId;
            TrainingGraph.AgentId = AgentId;
            TrainingGraph.IsShowing = IsShowingTrainingGraph;
        }

        private void UpdateRewardList()
        {
            RewardList.Mode = Mode;
            RewardList.TargetCheckpoint = TrainingGraph.TargetCheckpoint;
            RewardList.ShowCheckpointResult = TrainingGraph.TargetCheckpoint != null;
            
            // The list is rebuilt from the agent record every frame, so saved edits appear on the
            // next Update.
            RewardList.Rewards.Clear();
            var agent = _db.Agents.Get(AgentId);
            if (agent != null)
            {
                RewardList.Rewards.AddRange(agent.CurrentRewards);
            }
        }

        private void OnRewardAdded(int rewardIndex, RewardFunction reward)
        {
            var agent = _db.Agents.Get(AgentId);
            // The list is padded with nulls up to rewardIndex. With Count 2 and index 4, nulls are
            // added at 2, 3 and 4, and then slot 4 is set.
            for (var i = 0; i <= rewardIndex; i++)
            {
                if (agent.CurrentRewards.Count <= i) agent.CurrentRewards.Add(null);
            }
            
            agent.CurrentRewards[rewardIndex] = reward;
            // The agent object from Get is changed in place; this call is what records the change
            // in the table.
            _db.Agents.Update(agent);
        }

        /// <summary>
        /// Works the same as adding: it pads to the index and overwrites that slot.
        /// </summary>
        private void OnRewardEdited(int rewardIndex, RewardFunction reward)
        {
            var agent = _db.Agents.Get(AgentId);
            for (var i = 0; i <= rewardIndex; i++)
            {
                if (agent.CurrentRewards.Count <= i) agent.CurrentRewards.Add(null);
            }
            
            agent.CurrentRewards[rewardIndex] = reward;
            _db.Agents.Update(agent);
        }

        private void OnRewardRemoved(int rewardIndex, RewardFunction reward)
        {
            var agent = _db.Agents.Get(AgentId);
            // The slot is set to null rather than removed, so later rewards keep their indices;
            // the index must already exist.
            agent.CurrentRewards[rewardIndex] = null;
            _db.Agents.Update(agent);
        }
    }
}
