/*
 * Provides one entry in the save-file list: a select button, a delete button and a rename field.
 * Rename unlocks the input through the CanvasGroup. Finishing the edit by deselecting or
 * submitting either raises NameChanged or puts the last accepted label back. Clear detaches the
 * owner's listeners and subscribers and hides the entry, so it can be pooled and reused.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace BrivoRo.Animo.Game.UI
{
    public class FileButton : MonoBehaviour
    {
        public Button MainButton;
        public Button RenameButton;
        public Button DeleteButton;
        public CanvasGroup CanvasGroup;
        [SerializeField] private TMP_InputField InputField;

        public string Label
        {
            get => InputField.text;
            // Setting the label also stores it as the value that a rejected rename falls back to.
            set => InputField.text = cachedName = value;
        }

        private string cachedName;
        public event Action<string> NameChanged;

        /// <summary>
        /// Only MainButton and DeleteButton listeners are removed, because the owner adds those per
        /// use. RenameButton and the input listeners come from Awake and stay attached across
        /// reuse.
        /// </summary>
        public void Clear()
        {
            MainButton.onClick.RemoveAllListeners();
            DeleteButton.onClick.RemoveAllListeners();
            NameChanged = null;
            Label = "";
            CanvasGroup.interactable = false;
            CanvasGroup.blocksRaycasts = false;
            gameObject.SetActive(false);
        }

        private void Awake()
        {
            // The CanvasGroup starts non-interactive after Clear, so editing the name is possible
            // only after pressing Rename.
            RenameButton.onClick.AddListener(() =>
            {
                CanvasGroup.interactable = true;
                CanvasGroup.blocksRaycasts = true;
            });
            InputField.onDeselect.AddListener(TryChangeName);
            InputField.onSubmit.AddListener(TryChangeName);
        }

        /// <summary>
        /// Deselect and submit both land here, so one edit can raise NameChanged twice when submit
        /// is followed by losing focus.
        /// </summary>
        private void TryChangeName(string name)
        {
            // Any name containing "Sandbox" is refused and the field reverts to the cached label.
            // This matches FileSelector, which never lists paths containing that text.
            if(name.Contains("Sandbox"))
            {
                InputField.text = cachedName;
            }
            else NameChanged?.Invoke(name);
        }

    }
}
