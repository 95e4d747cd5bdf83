/*
 * Edits the selected character's name inline in a text field. Outside editing, Update copies the
 * saved name of the selected character into the field, caching it so unchanged text is not
 * rewritten. OnEditClicked captures the selected id, which both marks editing mode and fixes which
 * character receives the new name. OnEndEdit saves or restores the name and clears the id, ending
 * editing.
 */
#region
using TMPro;
using UnityEngine;
#endregion

namespace BrivoRo.Animo.Unity.UI {
    public class CharacterNameField : AnimoUIElement {

        #region Public Data
        
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsEditingName;
        
        public TMP_InputField TextField;
        
        #endregion

        #region Child Reference 

        public NameEditButton EditButton;

        #endregion
        
        #region Private Data

        /// <summary>
        /// Doubles as the editing flag: non-null from OnEditClicked until OnEndEdit.
        /// </summary>
        private int? _charId;

        /// <summary>
        /// The last saved name shown, used to put back the old name after blank input.
        /// </summary>
        private string _nameCache;

        #endregion

        #region Public Properties

        public bool IsEditing => _charId!=null;

        #endregion

        #region Engine Hooks

        protected override void Awake() {
            base.Awake();
            EditButton.OnClick += _ => OnEditClicked();
            TextField.onEndEdit.AddListener(OnEndEdit);
        }

        #endregion

        #region Event Callabcks

        /// <summary>
        /// An empty or whitespace-only name is discarded and the old name kept and shown again, but
        /// editing still ends.
        /// </summary>
        private void OnEndEdit(string nameValue) {
            // Ignores end-edit events that arrive while not editing.
            if(_charId==null) return;
            if(!string.IsNullOrWhiteSpace(nameValue))
                CommonSaveData.SetCharacterName(_charId.Value, nameValue);
            else TextField.text = _nameCache;
            _charId = null;
        }
        
        #endregion
        
        #region Public methods

        public void OnEditClicked() {
            _charId = AnimoUI.SelectedCharacterId;
            TextField.interactable = true;
            TextField.ActivateInputField();
            TextField.Select();
        }
        
        #endregion

        #region Private Methods
        
        public void Update() {
            Animator.TrySetBool(Anim_IsEditingName, IsEditing);
            TextField.interactable = IsEditing;

            // The field is not refreshed while editing, so typed text is not overwritten with the
            // saved name each frame.
            if (IsEditing) return;
            var nameValue = CommonSaveData.GetCharacterName(AnimoUI.SelectedCharacterId);
            if(_nameCache == nameValue) return;

            TextField.text = nameValue;
            _nameCache = nameValue;
        }

        #endregion
    }
}
