/// <summary>
/// Info panel tabs, Quest (0) then Topic (1), in that order.
/// </summary>
public enum InfoPanelTabs
{
    Quest,
    Topic
}
