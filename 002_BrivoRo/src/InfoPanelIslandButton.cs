/*
 * A list button for an island, shown once its unlock story state is met, with its label refreshed
 * each frame.
 */
using TMPro;

public class InfoPanelIslandButton : InfoPanelListButton
{
    public IslandAsset Island;
    public TextMeshProUGUI Text = null;

    public override bool ShouldShow => Island.UnlockStoryState.IsMet();

    protected virtual void Update()
    {
        Text.text = Island.DisplayName;
    }
}
