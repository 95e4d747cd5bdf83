public enum InfoPanelTabs
{
    Quest
}
