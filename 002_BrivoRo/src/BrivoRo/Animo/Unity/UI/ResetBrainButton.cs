/*
 * Erases a character's training after a confirmation step. Clicking opens the confirmation for the
 * selected character unless it is training. Confirming deletes the stored brain and checkpoints,
 * clears the loaded model and marks the character as resetting. Each frame, Update toggles the
 * resetting and can't-reset indicators, and disabling the button closes the confirmation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class ResetBrainButton : AnimoButtonElement
    {
        public GameObject AreYouSureObject;
        public Button YesSureButton;
        public Button NotSureButton;
        public Button CantResetWhileTrainingButton;
        public Button ResettingButton;

        public override string ToolTip => AreYouSureObject.activeInHierarchy ? "WARNING: This will reset all training" : null;

        protected override void Awake()
        {
            base.Awake();

            // Listeners are added once here, so confirm and cancel stay wired for the button's
            // whole life.
            YesSureButton.onClick.AddListener(OnConfirm);
            NotSureButton.onClick.AddListener(OnCancel);
        }

        protected override void OnButtonClick()
        {
            if (AnimoUI.SelectedCharacterId == null) return;
            if (TrainingSessionManager.Instance.IsAgentTraining(AnimoUI.SelectedCharacterId)) return;

            AreYouSureObject.SetActive(true);
        }

        private void OnConfirm()
        {
            // The selection can be cleared while the confirmation is open.
            if (AnimoUI.SelectedCharacterId == null) return;
            AreYouSureObject.SetActive(false);
            // Training may have started while the confirmation was open.
            if (TrainingSessionManager.Instance.IsAgentTraining(AnimoUI.SelectedCharacterId)) return;

            var id = AnimoUI.SelectedCharacterId.Value;

            // Stored brain and checkpoints are deleted before the in-memory model is cleared. The
            // character is then flagged so Update shows the resetting indicator.
            var database = AnimoSystem.Database;
            database.DeleteAgentBrain(id);
            database.Checkpoints.DeleteAgentCheckpoints(id);

            AnimoSystem.ModelManager.ClearAgentModel(id);

            CommonSaveData.SetCharacterResetting(id);
        }

        protected void OnCancel()
        {
            AreYouSureObject.SetActive(false);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Closing here means the panel is never already in mid-confirmation when the button is
            // shown again.
            AreYouSureObject.SetActive(false);
            CantResetWhileTrainingButton.gameObject.SetActive(false);
        }

        private void Update()
        {
            var isResetting = CommonSaveData.IsCharacterResetting(AnimoUI.SelectedCharacterId);
            ResettingButton.gameObject.SetActive(isResetting);

            var isTraining = TrainingSessionManager.Instance.IsAgentTraining(AnimoUI.SelectedCharacterId);
            CantResetWhileTrainingButton.gameObject.SetActive(isTraining);
        }
    }
}
