/*
 * Writes .level files with chosen access times into a temporary folder and builds a FileSelector
 * whose FileButton prefab is made from loose objects. It then checks the list order and the
 * rename, delete, select and close events. Open lists the files that match the pattern, most
 * recently accessed first, each labelled by the given name function. Reopening fills the same
 * anchor again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrivoRo.Animo.Game.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    public class FileListTests
    {
        [Fact]
        public void FilesListNewestFirstAndSelectRenameDeleteAreReported()
        {
            EngineHost.Reset();
            var dir = Directory.CreateTempSubdirectory("brivoro-files").FullName;
            var now = DateTime.Now;
            // Write times are all equal, so only access time sets the order: 1, 2 and 3 hours old
            // give new, mid and old. Sandbox is the newest, yet it is left out of the list.
            foreach (var (name, age) in new[] { ("old", 3), ("new", 1), ("mid", 2), ("Sandbox", 0) })
            {
                var path = Path.Combine(dir, name + ".level");
                File.WriteAllText(path, name);
                File.SetLastWriteTime(path, now.AddDays(-10));
                File.SetLastAccessTime(path, now.AddHours(-age));
            }
            // notes.txt does not match *.level, so it never appears.
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "");

            var prefab = Ui.Make<FileButton>("FileButton", activate: false);
            var go = prefab.gameObject;
            prefab.MainButton = go.AddComponent<Button>();
            prefab.CanvasGroup = go.AddComponent<CanvasGroup>();
            prefab.RenameButton = Ui.Child<Button>(prefab, "Rename");
            prefab.DeleteButton = Ui.Child<Button>(prefab, "Delete");
            Ui.Set(prefab, "InputField", Ui.Child<TMP_InputField>(prefab, "Name"));
            var anchor = new GameObject("Anchor").transform;
            var close = new GameObject("Close").AddComponent<Button>();
            var selector = Ui.Make<FileSelector>("Files", null, false, ("CloseButton", close), ("FileButtonPrefab", prefab), ("FileButtonAnchor", anchor));

            var events = new List<string>();
            selector.FileSelected += p => events.Add("select " + Path.GetFileName(p));
            selector.FileDeleted += p => events.Add("delete " + Path.GetFileName(p));
            selector.FileRenamed += (p, n) => events.Add($"rename {Path.GetFileName(p)} {n}");
            selector.Closed += () => events.Add("closed");
            // Returns the active buttons under the anchor, in sibling order.
            FileButton[] Shown() => anchor.Cast<Transform>().Select(t => t.GetComponent<FileButton>()).Where(b => b.gameObject.activeSelf).ToArray();

            selector.Open("*.level", Path.GetFileNameWithoutExtension, dir);
            EngineHost.RunFrame(0.02f);
            Assert.True(selector.gameObject.activeSelf);
            Assert.Equal(new[] { "new", "mid", "old" }, Shown().Select(b => b.Label));

            var mid = Shown()[1];
            // Rename makes the button's group interactive. Submitting "MySandbox" leaves the label
            // as "mid", while deselecting with "middle" renames it, and only that rename is
            // reported.
            mid.RenameButton.onClick.Invoke();
            Assert.True(mid.CanvasGroup.interactable);
            var input = Ui.Get<TMP_InputField>(mid, "InputField");
            input.text = "MySandbox";
            input.onSubmit.Invoke(input.text);
            Assert.Equal("mid", mid.Label);
            input.text = "middle";
            input.onDeselect.Invoke(input.text);

            // Each delete reports the file and is then followed by a select of the file now listed
            // first, as the expected event order shows.
            Shown()[0].DeleteButton.onClick.Invoke();
            Assert.Equal(new[] { "middle", "old" }, Shown().Select(b => b.Label));
            Shown()[0].DeleteButton.onClick.Invoke();
            Assert.Equal(new[] { "old" }, Shown().Select(b => b.Label));
            close.onClick.Invoke();
            Assert.False(selector.gameObject.activeSelf);
            Assert.Equal(new[] { "rename mid.level middle", "delete new.level", "select mid.level", "delete mid.level", "select old.level", "closed" }, events);

            events.Clear();
            File.WriteAllText(Path.Combine(dir, "latest.level"), "");
            selector.Open("*.level", Path.GetFileNameWithoutExtension, dir);
            // latest.level has the newest access time, so it comes first. The deleted and renamed
            // files show up again under their file names, so the selector only reported those
            // events without changing the disk. The anchor holds exactly four children, so the
            // earlier buttons were reused rather than added again.
            Assert.Equal(new[] { "latest", "new", "mid", "old" }, Shown().Select(b => b.Label));
            Assert.Equal(4, anchor.childCount);
            // Clicking a main button reports a select and then closes the selector.
            Shown()[3].MainButton.onClick.Invoke();
            Assert.Equal(new[] { "select old.level", "closed" }, events);
            Directory.Delete(dir, true);
        }
    }
}
