/*
 * Shows one past training session: title, graph, that session's rewards, total steps and duration.
 * The owning list sets SessionName, SessionId and AgentId. Every frame they are passed to the
 * graph and the reward list. The database is queried only when the agent or session differs from
 * the values cached in the _last fields. StepCount and SessionLengthSecs are public so the
 * progress panel can sum them.
 */
using System;
using System.Linq;
using TMPro;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Tools;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class AnimoSessionPanel : AnimoPanelElement
    {
        [Header("References")] 
        
        public TextMeshProUGUI Title;
        
        public int StepCount;
        public TextMeshProUGUI StepCountText;
        
        public int SessionLengthSecs;
        public TextMeshProUGUI SessionLengthText;
        
        public TrainingGraph TrainingGraph;
        public RewardList RewardList;
        
        [Header("Animator")]
        
        [AnimatorParameter] public int Anim_RewardEditMode;

        [Header("State")]
        
        public string SessionName;
        public string SessionId;
        public int? AgentId;

        private string _lastSessionName;
        private string _lastSessionId;
        private int? _lastAgentId;
        
        private AnimoDatabase _db => AnimoSystem.Database;
        
        protected override void Update()
        {
            base.Update();
            
            UpdateTitle();
            UpdateTrainingGraph();
            UpdateRewardList();
        }

        private void UpdateTitle()
        {
            if (SessionName == _lastSessionName) return;
            Title.text = $"Session {SessionName}";
        }

        private void UpdateTrainingGraph()
        {
            TrainingGraph.SessionId = SessionId;
            TrainingGraph.AgentId = AgentId;
            TrainingGraph.IsShowing = true;
        }

        private void UpdateRewardList()
        {
            // The reward list follows the checkpoint the graph targets, updated every frame.
            RewardList.TargetCheckpoint = TrainingGraph.TargetCheckpoint;
            RewardList.ShowCheckpointResult = true;
            
            // Rewards, steps and length are reloaded only when agent or session changes; otherwise
            // the list keeps its current contents.
            if (AgentId != _lastAgentId || SessionId != _lastSessionId)
            {
                _lastSessionId = SessionId;
                _lastAgentId = AgentId;
                
                RewardList.Rewards.Clear();
                // If either id is null, only the reward list is cleared; the counts and their
                // texts keep their last values.
                if (SessionId != null && AgentId != null)
                {                    
                    _db.Checkpoints.GetAgentRewardsForSession(SessionId, AgentId.Value, RewardList.Rewards);
                    
                    // The pooled list returns to the pool when this block ends.
                    using var _ = PooledList<CheckpointData>.Acquire(out var epChkpts);

                    // Gets StepCount
                    StepCount = 0;
                    _db.Checkpoints.GetAgentCheckpointsForSession(AgentId.Value, SessionId, epChkpts);
                    // A span needs at least two checkpoints; with one or none, the length is 0.
                    if (epChkpts.Count >= 2)
                    {
                        var firstChkpt = epChkpts.First();
                        var lastChkpt = epChkpts.Last();
                        
                        // Dividing by 1000 turns the stored timestamp into milliseconds. First
                        // 5,000,000 and last 95,000,000 give 90 seconds, taken from the list's
                        // first and last entries in the order returned.
                        var firstDt = DateTimeOffset.FromUnixTimeMilliseconds(firstChkpt.Timestamp / 1000);
                        var lastDt = DateTimeOffset.FromUnixTimeMilliseconds(lastChkpt.Timestamp / 1000);
                        
                        SessionLengthSecs = Mathf.RoundToInt((float)(lastDt - firstDt).TotalSeconds);
                    }
                    else
                    {
                        SessionLengthSecs = 0;
                    }

                    foreach (var chkpt in epChkpts)
                    {
                        // The step total is the sum over every episode of every checkpoint in the
                        // session.
                        foreach (var ep in chkpt.Episodes) StepCount += ep.StepCount;
                    }
                    StepCountText.text = StepCount.ToString();
                    if (SessionLengthText) SessionLengthText.text = TimeSpan.FromSeconds(SessionLengthSecs).ToString("c");
                }
            }
        }
    }
}
