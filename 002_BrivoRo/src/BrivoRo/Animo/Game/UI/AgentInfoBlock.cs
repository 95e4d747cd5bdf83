/*
 * Fills one agent's row in a UI list and clears it again. Open reads the agent's character asset,
 * location, training state and stored data from shared singletons and the database. It then sets
 * the name and icon and shows or hides the optional widgets. Close blanks the same fields and by
 * default destroys the row, so a row is meant to be opened once per agent and then thrown away.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using BrivoRo.Animo.Data;

namespace BrivoRo.Animo.Game.UI
{
    public class AgentInfoBlock : MonoBehaviour
    {
        /// <summary>
        /// Holds the id passed to Open until Close resets it to 0.
        /// </summary>
        public int AgentId { get; private set; } //Should be the AgentData id

        public TextMeshProUGUI NameText;

        public TextMeshProUGUI StatusText;
        public Button LocateButton;
        public Button RecallButton;
        public Button DetailsButton;
        public Button BaseButton;
        public Image CharacterIcon;


        public Image RewardAlert;
        [SerializeField]
        private GameObject TrainingIndicator;

        /// <summary>
        /// Every lookup uses the same id, so the singletons and the database must already know this
        /// agent before the row opens. The result of the database Get is used without a null check.
        /// </summary>
        public void Open(int agentId)
        {
            AgentId = agentId;
            var characterAsset = PrefabLibrary.Instance.GetCharacterAsset(agentId);
            var (levelName, levelId) = LevelManager.Instance.GetAgentLocation(AgentId);
            bool isTraining = TrainingSessionManager.Instance.IsAgentTraining(AgentId);
            AgentData agent = AnimoSystem.Database.Agents.Get(agentId);
            // An empty or null level name means the agent is not placed in any level. That single
            // flag drives both the Locate and the Recall buttons.
            var isInField = !string.IsNullOrEmpty(levelName);
            NameText.text = CommonSaveData.GetCharacterName(agentId);
            CharacterIcon.sprite = characterAsset.Icon;
            // StatusText, RecallButton, LocateButton, TrainingIndicator and RewardAlert are
            // optional and go through Unity's null check. NameText and CharacterIcon are used
            // directly and must be assigned.
            if (StatusText)
            {
                StatusText.text = (levelName);
            }

            if (RecallButton)
            {
                // Recall is offered only for an agent that is in a level and not in a training
                // session.
                RecallButton.gameObject.SetActive(!isTraining && isInField);
            }

            if (LocateButton)
            {
                LocateButton.gameObject.SetActive(isInField);
            }
            if (TrainingIndicator)
            {
                TrainingIndicator.SetActive(isTraining);
            }
            if (RewardAlert)
            {
                // The alert's visibility follows the agent's CurrentRewards count.
                RewardAlert.gameObject.SetActive(agent.CurrentRewards.Count == 0);
            }
        }

        /// <summary>
        /// Passing false keeps the GameObject alive with blank fields and AgentId 0, so it can be
        /// opened again.
        /// </summary>
        public void Close(bool willDestroy = true)
        {
            if (StatusText)
            {
                StatusText.text = "";
            }
            NameText.text = "";
            CharacterIcon.sprite = null;
            AgentId = 0;
            if (willDestroy)
            {
                Destroy(gameObject);
            }
        }
    }
}
