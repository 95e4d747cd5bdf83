/*
 * Fills a fixed set of QuestElements from the island's quests each frame, sorted so key quests
 * come first. Elements beyond the quest count are hidden, and with no island the whole list hides
 * itself. HighlightQuest forwards a highlight to every element holding the given quest.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Unity.UI
{
    public class QuestList : AnimoUIElement
    {
        public IslandAsset Island;
        public IslandInfoElement InfoElement;
        public List<QuestElement> QuestElements = new List<QuestElement>();

        protected void Update()
        {
            InfoElement.Island = Island;

            var islandData = Island;
            if (!islandData) IsShowing = false;
            if (!IsShowing) return;

            var questAssets = islandData.QuestAssets;
            // Sorting runs on the pooled list from GetPooledCopy, and the using disposes it when
            // Update ends.
            using var sortedQuests = questAssets.GetPooledCopy(it => it);

            sortedQuests.List.Sort(QuestSortComparison);

            for (var i = 0; i < QuestElements.Count; i++)
            {
                var questElement = QuestElements[i];
                if (i >= sortedQuests.List.Count)
                {
                    questElement.IsShowing = false;
                    continue;
                }

                var questData = sortedQuests.List[i];
                questElement.IsShowing = true;
                questElement.Quest = questData;
            }
        }

        private static int QuestSortComparison(QuestAsset a, QuestAsset b)
        {
            // Key quests are shifted down by 100. Key quest 2 becomes -98 while normal quest 1
            // stays 1, so the key quest sorts first.
            var aIndex = a.Options.IsKeyQuest ? a.Options.QuestNumber - 100 : a.Options.QuestNumber;
            var bIndex = b.Options.IsKeyQuest ? b.Options.QuestNumber - 100 : b.Options.QuestNumber;
            return aIndex.CompareTo(bIndex);
        }

        public void HighlightQuest(QuestAsset questAsset)
        {
            foreach (var element in QuestElements)
                if (element.Quest == questAsset)
                    element.Highlight();
        }
    }
}
