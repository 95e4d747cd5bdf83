/*
 * Shows one quest entry. Each frame, Update copies the assigned Quest's description, icon and
 * per-character completion icons into the UI. It also drives Animator values for earlier
 * completion, lock state, key-quest status and quest number. The completed and needs-reset flags
 * come from the island's quest behaviour, and only when the overworld has an island with a quest
 * controller. Clicking does nothing; Highlight is called from outside to play the highlight
 * trigger.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class QuestElement : AnimoButtonElement
    {
        [SerializeField] private TextMeshProUGUI Description;

        [Header("Animator"), SerializeField] private Animator Animator;
        [SerializeField, AnimatorParameter] private int Anim_HasBeenCompletedBefore;
        [SerializeField, AnimatorParameter] private int Anim_IsCompleted;
        [SerializeField, AnimatorParameter] private int Anim_IsLocked;
        [SerializeField, AnimatorParameter] private int Anim_NeedsReset;
        [SerializeField, AnimatorParameter] private int Anim_OnQuestHighlight;
        [SerializeField, AnimatorParameter] private int Anim_QuestNumber;
        [SerializeField, AnimatorParameter] private int Anim_IsKeyQuest;

        [SerializeField] private Image QuestIcon;
        [FormerlySerializedAs("Animos"), FormerlySerializedAs("CompletedCharacters"), SerializeField]
        private Image[] CompletedCharacterIcons;

        public QuestAsset Quest;

        private void Update()
        {
            // With no quest the text is cleared and every other display keeps its previous value.
            if (!Quest)
            {
                Description.text = "";
                return;
            }

            for (var cIndex = 0; cIndex < CompletedCharacterIcons.Length; cIndex++)
            {
                var characterIcon = CompletedCharacterIcons[cIndex];
                // Icon slots start at 0 but character indices start at 1, so slot 0 shows whether
                // character 1 completed the quest.
                var characterIndex = cIndex + 1;
                var hasBeenCompleted = CommonSaveData.HasQuestBeenCompleted(Quest.QuestId, characterIndex);
                characterIcon.enabled = hasBeenCompleted;
            }

            Description.text = Quest.Options.Description;
            if (QuestIcon && Quest.Options.QuestIcon) QuestIcon.sprite = Quest.Options.QuestIcon;

            var hasBeenCompletedBefore = CommonSaveData.HasQuestBeenCompleted(Quest.QuestId);
            Animator.TrySetBool(Anim_HasBeenCompletedBefore, hasBeenCompletedBefore);

            Animator.TrySetBool(Anim_IsLocked, !Quest.IsUnlocked);

            Animator.TrySetBool(Anim_IsKeyQuest, Quest.Options.IsKeyQuest);

            Animator.TrySetInteger(Anim_QuestNumber, Quest.Options.QuestNumber);

            var island = LevelManager.Overworld.IslandController;
            // Without an island or quest controller the method stops here, leaving the completed
            // and needs-reset flags as last set.
            if (!island) return;
            if (!island.QuestController) return;
            var questBehaviour = island.GetQuestBehaviour(Quest.QuestId);
            if (questBehaviour != null)
            {
				Animator.TrySetBool(Anim_IsCompleted, questBehaviour.QuestAsset.HasBeenCompleted);
				Animator.TrySetBool(Anim_NeedsReset, questBehaviour.RequiresQuestReset());
            }
            else
            {
                Animator.TrySetBool(Anim_IsCompleted, false);
                Animator.TrySetBool(Anim_NeedsReset, false);
            }
        }

        protected override void OnButtonClick()
        {
        }

        public void Highlight()
        {
            Animator.TrySetTrigger(Anim_OnQuestHighlight);
        }
    }
}
