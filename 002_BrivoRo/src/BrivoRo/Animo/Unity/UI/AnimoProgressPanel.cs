/*
 * Lists the selected agent's past training sessions as one panel each and shows their summed steps
 * and duration. Update reads the selected character, fills the session ids from the checkpoint
 * table, and drops the last id if TrainingSessionManager still holds it. Panels are reused by
 * position, created from the template as needed, and destroyed past the end of the list.
 * LateUpdate runs after every Update in the frame, so its totals use the values the session panels
 * computed this frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class AnimoProgressPanel : CharacterPanelTab
    {
        [Header("References")]
        
        public RectTransform SessionPanelContainer;
        public AnimoSessionPanel SessionPanel; // Template 
        
        public RectTransform ProgressPlaceholder;
        
        public TextMeshProUGUI TotalStepCountText;
        public int TotalStepCount;
        
        public TextMeshProUGUI TotalTrainingTimeText;
        public int TotalTrainingTimeSecs;
        
        public override CharacterPanelTabs Tab => CharacterPanelTabs.Progress;
        
        protected override void Awake()
        {
            base.Awake();
            // The true argument includes inactive children, so every panel placed in the
            // container, including the template if it sits there, starts hidden.
            foreach (var panel in SessionPanelContainer.GetComponentsInChildren<AnimoSessionPanel>(true))
            {
                panel.gameObject.SetActive(false);
            }
        }

        [Header("State")]
        
        private int? _agentId;
        private List<string> _sessionIds = new();
        private List<AnimoSessionPanel> _sessionPanels = new();

        protected void Update()
        {
            _agentId = AnimoUI.SelectedCharacterId;
            UpdateSessions();
        }
        
        private void LateUpdate()
        {
            TotalStepCount = 0;
            TotalTrainingTimeSecs = 0;
            
            foreach (var panel in _sessionPanels)
            {
                TotalStepCount += panel.StepCount;
                TotalTrainingTimeSecs += panel.SessionLengthSecs;
            }
            
            TotalStepCountText.text = TotalStepCount.ToString();
            // The "c" format gives hours, minutes and seconds; 3725 seconds shows as 01:02:05.
            if (TotalTrainingTimeText) TotalTrainingTimeText.text = TimeSpan.FromSeconds(TotalTrainingTimeSecs).ToString("c");
        }
        
        private void UpdateSessions()
        {
            var db = AnimoSystem.Database;
            var tm = TrainingSessionManager.Instance;
            
            // Get session ids
            _sessionIds.Clear();
            // The list is emptied and refilled every frame; with no selected agent it stays empty,
            // so all panels are removed below.
            if (_agentId != null) db.Checkpoints.GetAgentSessions(_agentId.Value, _sessionIds);
            if (_sessionIds.Count > 0)
            {
                var lastSessionId = _sessionIds.Last();
                var lastSession = tm.GetSession(lastSessionId);
                // Only the last id is checked, and it is dropped only when the manager returns a
                // session for it.
                if (lastSession != null) _sessionIds.RemoveAt(_sessionIds.Count - 1); // last session is the current one
            }

            for (var i = 0; i < _sessionIds.Count; i++)
            {
                var sessionId = _sessionIds[i];

                // Initialize panels on demand
                var panel = _sessionPanels.Count > i ? _sessionPanels[i] : null;
                if (panel == null)
                {
                    panel = Instantiate(SessionPanel, SessionPanelContainer.transform);
                    _sessionPanels.Add(panel);
                }
                
                // Update panel
                panel.SessionName = (i + 1).ToString();
                // This is reached only when ids were found, which requires _agentId to have a
                // value.
                panel.AgentId = _agentId.Value;
                panel.SessionId = sessionId;
                
                panel.gameObject.SetActive(true);
            }

            // Destroy panels on overflow
            for (var i = _sessionIds.Count; i < _sessionPanels.Count; i++)
            {
                var panel = _sessionPanels[i];
                Destroy(panel.gameObject);                
            }

            // This removes the entries destroyed above; with 5 panels and 3 ids, indices 3 and 4
            // go and the count is 2. Without overflow the count is 0.
            _sessionPanels.RemoveRange(_sessionIds.Count, _sessionPanels.Count - _sessionIds.Count);
            
            if (ProgressPlaceholder != null)
            {
                // The placeholder is shown only when there are no past sessions.
                ProgressPlaceholder.gameObject.SetActive(_sessionPanels.Count == 0);
            }
        }
    }
}
