/*
 * Shows the current phrase from the dialogue manager with a typewriter text animator, polling the
 * manager each frame instead of being pushed text. A box adds itself to the manager's
 * DialogueBoxes list when enabled and removes itself when disabled. Update compares the current
 * dialogue and phrase ids with the last ones shown, and only on a change fires the next-phrase
 * animator trigger and restarts the text. Clicks on the button or the blocker either finish the
 * reveal or ask the manager to advance.
 */
using Febucci.UI;

using UnityEngine;
using UnityEngine.UI;

using BrivoRo.Animo.Unity.UI;

namespace BrivoRo.Animo.Game.UI
{
    public class DialogueBox : AnimoUIElement
    {
        #region Serialized
        /// <summary>
        /// Updated every frame in Update and forced to false on disable. It is shown in the
        /// inspector but not meant to be set there.
        /// </summary>
        [ReadOnly] public bool IsTalking = true;

        public Button DialogueButton;
        public Button Blocker;
        public TextAnimatorPlayer TextPlayer;
        public Animator Animator;

        [Header("Animation")]
        [AnimatorParameter]
        public int Anim_IsHovered;

        [AnimatorParameter]
        public int Anim_OnNext;

        [AnimatorParameter]
        public int Anim_IsTalking;
        #endregion

        #region Properties
        public TextAnimator TextAnimator => TextPlayer.textAnimator;
        private DialogueManager DialogueManager => DialogueManager.Instance;
        #endregion

        private string _lastDialogueId;
        /// <summary>
        /// Nullable, so null can mean "nothing shown yet" and never matches a real phrase id.
        /// </summary>
        private int? _lastPhraseId;

        protected override void Awake()
        {
            base.Awake();

            DialogueButton.onClick.AddListener(OnNextClicked);
            Blocker.onClick.AddListener(OnNextClicked);
        }

        private void OnEnable()
        {
            // Clearing the remembered ids makes the next Update show the manager's current phrase
            // again after a re-enable, even if it is the same phrase as before.
            _lastDialogueId = null;
            _lastPhraseId = null;
            DialogueManager.Instance.DialogueBoxes.Add(this);

        }


        /// <summary>
        /// Either complete typewriter animation or move onto next phrase
        /// </summary>
        public void OnNextClicked()
        {
            // Two clicks are needed to move on while text is still typing: the first reveals all
            // letters, the second calls MoveNext.
            if (TextAnimator.allLettersShown)
            {
                DialogueManager.MoveNext();
            }
            else
            {
                TextPlayer.SkipTypewriter();
            }
        }

        protected void Update()
        {
            var dialogue = DialogueManager.CurrentDialogue;
            var phrase = DialogueManager.CurrentPhrase;

            // The full-screen blocker exists only while the dialogue button is active in the
            // hierarchy, so clicks elsewhere also advance the dialogue.
            Blocker.gameObject.SetActive(DialogueButton.gameObject.activeInHierarchy);
            // With no current phrase this is false. It is also false once every letter is shown,
            // so the talking animation stops when typing ends.
            IsTalking = !TextAnimator.allLettersShown && (phrase?.IsTalking ?? false);
            Animator.TrySetBool(Anim_IsTalking, IsTalking);
            Animator.TrySetBool(Anim_IsHovered, IsHovered);

            // A box returns early here until the manager has both a dialogue and a phrase. The
            // pair of ids is compared because the same phrase id can occur in another dialogue.
            if (phrase == null || dialogue == null || (phrase.Id == _lastPhraseId
                && dialogue.DialogueId == _lastDialogueId)) return;

            Animator.TrySetTrigger(Anim_OnNext);
            TextPlayer.ShowText(phrase.Text);
            _lastPhraseId = phrase.Id;
            _lastDialogueId = dialogue.DialogueId;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Empties the text and skips the typewriter so a re-enabled box does not briefly
            // replay the old phrase.
            TextPlayer.ShowText(string.Empty);
            TextPlayer.SkipTypewriter();
            IsTalking = false;
            // The Unity null check skips the removal when the manager instance is missing or
            // already destroyed.
            if (DialogueManager.Instance) DialogueManager.Instance.DialogueBoxes.Remove(this);
        }
    }
}
