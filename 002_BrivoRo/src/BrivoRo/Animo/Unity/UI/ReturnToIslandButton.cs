/*
 * Opens the overworld on the current island when clicked, and names that island in the tooltip.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public class ReturnToIslandButton : AnimoButtonElement
    {
        protected override void OnButtonClick() => LevelManager.OpenOverworld(LevelManager.Overworld.CurrentIslandAsset);

        public override string ToolTip => "Back to " + LevelManager.Overworld.CurrentIslandAsset.DisplayName;
    }
}
