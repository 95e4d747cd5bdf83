/*
 * Lists files from one or more directories as pooled FileButtons and reports the user's choices
 * through events. Open enumerates matching files, sorts them by last access time and gives each a
 * button with a label. The selector keeps a button-to-path map for as long as it is open.
 * Selecting raises FileSelected and closes. Deleting raises FileDeleted, returns that button to
 * the pool and reports the next visible file as selected. Close puts every remaining button back
 * into the stack for the next Open.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Game.UI
{
    public class FileSelector : MonoBehaviour
    {
        [SerializeField] private Button CloseButton = null;
        [SerializeField] private FileButton FileButtonPrefab = null;
        [SerializeField] private Transform FileButtonAnchor = null;

        /// <summary>
        /// Holds only the buttons shown in the current session. A button is either in this map or
        /// in the pool stack, never both.
        /// </summary>
        private readonly Dictionary<FileButton, string> filePathByButton = new Dictionary<FileButton, string>();
        private readonly Stack<FileButton> availableFileButtons = new Stack<FileButton>();
        /// <summary>
        /// Scratch list reused across Open calls and emptied after each one.
        /// </summary>
        private readonly List<string> tempfilePaths = new List<string>();

        public event Action<string> FileSelected;
        public event Action<string> FileDeleted;
        public event Action<string, string> FileRenamed;
        public event Action Closed;

        /// <summary>
        /// labelSelector maps a full path to display text. When it is null every label is null. The
        /// sort puts the most recently accessed file first, so i is also that button's sibling
        /// order.
        /// </summary>
        public void Open(string filter, Func<string, string> labelSelector, params string[] directories)
        {
            PopulateTempFilePaths(filter, directories);
            for (int i = 0; i < tempfilePaths.Count; i++)
            {
                var fileName = tempfilePaths[i];
                AddFileButton(fileName, i, labelSelector?.Invoke(fileName));
            }

            tempfilePaths.Clear();
            gameObject.SetActive(true);
        }

        public void Close()
        {
            // Clearing a button does not touch the dictionary, so enumerating Keys while clearing
            // is allowed. The map is emptied only afterwards.
            foreach (var button in filePathByButton.Keys)
            {
                button.Clear();
                availableFileButtons.Push(button);
            }
            filePathByButton.Clear();

            Closed?.Invoke();
            gameObject.SetActive(false);
        }

        private void PopulateTempFilePaths(string filter, params string[] directories)
        {
            foreach (var directory in directories)
                foreach (var filePath in Directory.EnumerateFiles(directory, filter))
                {
                    // Paths containing "Sandbox" are skipped at any position, including directory
                    // names.
                    if (filePath.Contains("Sandbox")) continue;
                    tempfilePaths.Add(filePath);
                }

            // The comparer returns the sign of b minus a in seconds, so the newer time sorts
            // first. Example: files accessed at 10:00 and 10:05 compare as 10:05 minus 10:00,
            // positive, so the 10:05 file goes first.
            tempfilePaths.Sort((a, b) => Math.Sign((File.GetLastAccessTime(b) - File.GetLastAccessTime(a)).TotalSeconds));
        }

        private FileButton GetFileButton()
        {
            // Pooled buttons keep their parent under FileButtonAnchor, so only new instances need
            // the anchor as parent.
            if (availableFileButtons.Count == 0)
            {
                return Instantiate(FileButtonPrefab, FileButtonAnchor);
            }
            else
            {
                return availableFileButtons.Pop();
            }
        }

        private void AddFileButton(string file, int order, string label)
        {
            var fileButton = GetFileButton();
            // The sibling index is set on the MainButton's transform, not on the FileButton's own
            // transform.
            fileButton.MainButton.transform.SetSiblingIndex(order);
            fileButton.Label = label;
            fileButton.MainButton.onClick.AddListener(() => OnFileButtonClicked(fileButton));
            fileButton.DeleteButton.onClick.AddListener(() => OnFileDeleteClicked(fileButton));
            // The path is looked up when the rename happens, not captured here, so it follows the
            // map's current entry for this button.
            fileButton.NameChanged += name => 
            {
                FileRenamed?.Invoke(filePathByButton[fileButton], name);
            };
            fileButton.gameObject.SetActive(true);
            // Add throws if the button is already mapped. A popped pool button has been removed
            // from the map, so this cannot collide after Close or a delete.
            filePathByButton.Add(fileButton, file);
        }

        private void OnFileButtonClicked(FileButton fileButton)
        {
            // The path is read before Close empties the map.
            FileSelected?.Invoke(filePathByButton[fileButton]);
            Close();
        }
        private void OnFileDeleteClicked(FileButton fileButton)
        {
            FileDeleted?.Invoke(filePathByButton[fileButton]);
            filePathByButton.Remove(fileButton);
            fileButton.Clear();
            availableFileButtons.Push(fileButton);
            // After a delete the first other shown button under the anchor is reported as
            // selected, or null when none is left.
            FileButton first = null;
            foreach (Transform child in FileButtonAnchor)
            {
                // The deleted button is still a child of the anchor but now inactive. Checking
                // both identity and activeSelf skips it and any pooled, hidden buttons.
                if (child == fileButton.transform || !child.gameObject.activeSelf) continue;

                first = child.GetComponent<FileButton>();
                break;
            }

            string filePath = null;
            if (first) filePathByButton.TryGetValue(first, out filePath);
            FileSelected?.Invoke(filePath);
        }
        /// <summary>
        /// The close button is wired once, at Start.
        /// </summary>
        private void Start() => CloseButton.onClick.AddListener(Close);
    }
}
