/*
 * An info panel with a topic tab and a quest tab. Awake builds one topic button per configured
 * page and one island button per quest island flagged for the panel, and wires each button to its
 * list. Update switches visibility by the current tab: the topic list with its pages, or the
 * island list with the quest page. HighlightIsland and HighlightQuest switch to the quest tab and
 * select the matching island, which lets other code, such as the portrait's hint click, point the
 * player at an island.
 */
using System.Collections.Generic;

using BrivoRo.Animo.Unity.UI;

using UnityEngine;
using UnityEngine.Serialization;

public class InfoPanel : AnimoPanelElement
{
    public TabMapping<InfoPanelTabs> Tabs = new();

    [FormerlySerializedAs("InfoList")]
    public InfoPanelList TopicList;
    public InfoPanelList IslandList;
    public InfoPanelTopicButton InfoButtonPrefab = null;
    public InfoPanelIslandButton IslandButtonPrefab = null;
    public List<TopicPage> InfoPages = new();
    public GameObject TopicView;
    public QuestList QuestListPage;

    public InfoPanelTabs Tab => Tabs.CurrentValue;

    protected override void Awake()
    {
        base.Awake();
        // The tab mapping gets its Awake and Update calls only from this panel.
        Tabs.Awake();
        foreach (var topicPage in InfoPages)
        {
            var infoPill = Instantiate(InfoButtonPrefab, TopicList.ButtonAnchor);
            infoPill.TopicPage = topicPage;
            infoPill.List = TopicList;
            TopicList.Buttons.Add(infoPill);
        }
        // The first topic shown is selected, or none while all are locked, so the list picks the
        // first to show later. Throws below if no island is shown in the panel.
        TopicList.SelectedButton = TopicList.Buttons.Find(it => it.ShouldShow);

        foreach (var island in PrefabLibrary.Instance.QuestIslands)
        {
            if (!island.ShowInInfoPanel) continue;
            var infoPill = Instantiate(IslandButtonPrefab, IslandList.ButtonAnchor);
            infoPill.Island = island;
            infoPill.List = IslandList;
            IslandList.Buttons.Add(infoPill);
        }
        IslandList.SelectedButton = IslandList.Buttons[0];

    }

    protected override void Update()
    {
        base.Update();
        Tabs.Update();

        if (Tab == InfoPanelTabs.Quest)
        {
            IslandList.IsShowing = true;
            TopicList.IsShowing = false;
            TopicView.SetActive(false);
            QuestListPage.IsShowing = true;
            
            var selectedIslandButton = IslandList.SelectedButton as InfoPanelIslandButton;
            // Unity's bool test treats a missing or destroyed button as false, and the main island
            // is then used as the fallback.
            var island = selectedIslandButton ? selectedIslandButton.Island : null;

            if (!island)
                island = PrefabLibrary.Instance.MainIsland;

            QuestListPage.Island= island;
        }
        else
        {
            IslandList.IsShowing = false;
            TopicList.IsShowing = true;
            TopicView.SetActive(true);
            QuestListPage.IsShowing = false;

            foreach (var button in TopicList.Buttons)
            {
                if (button is not InfoPanelTopicButton topicButton)
                    continue;

                // Only the selected topic's page is active; buttons that are not topic buttons are
                // skipped.
                topicButton.TopicPage.gameObject.SetActive(topicButton == TopicList.SelectedButton);
            }
        }
    }

    public void HighlightQuest(QuestAsset questAsset, IslandAsset asset)
    {
        Tabs.CurrentValue = InfoPanelTabs.Quest;
        
        HighlightIsland(asset);

        // The quest page's island is reassigned from the selected island button in the next
        // Update, not here.
        QuestListPage.HighlightQuest(questAsset);
    }

    public void HighlightIsland(IslandAsset asset)
    {
        Tabs. CurrentValue = InfoPanelTabs.Quest;

        // Selects the first island button whose asset matches; if none matches, the previous
        // selection stays.
        foreach (var button in IslandList.Buttons)
        {
            if (button is not InfoPanelIslandButton islandButton)
                continue;
            
            if (islandButton.Island != asset)
                continue;

            IslandList.SelectedButton = button;
            break;
        }
    }
}
