/*
 * A yes/no prompt whose answer is polled. Show opens it and clears Result, and the two buttons set
 * Result to true or false.
 */
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI {
    public class CharacterUnlockPrompt : AnimoPanelElement {

        #region Public Data

        public Button YesButton;

        public Button NoButton;

        /// <summary>
        /// Null means no answer has been given since the last Show.
        /// </summary>
        public bool? Result { get; private set; }

        #endregion

        #region Engine Hooks

        protected override void Awake() {
            base.Awake();
            YesButton.onClick.AddListener(() => Result = true);
            NoButton.onClick.AddListener(() => Result = false);
        }

        #endregion
        #region Public Methods

        public void Show() {
            IsShowing = true;
            // Reset on every Show, so an answer from an earlier prompt is not read again.
            Result = null;
        }
        

        #endregion

    }
}
