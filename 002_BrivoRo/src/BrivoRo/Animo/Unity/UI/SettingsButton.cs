/*
 * Menu button: when a UI root exists, it toggles the settings panel and hides that panel's
 * controls sub-panel.
 */
namespace BrivoRo.Animo.Unity.UI
{
	public class SettingsButton : AnimoButtonElement
	{
		public override string ToolTip => "Menu";

		protected override void OnButtonClick()
		{
			if (!AnimoUI) return;
			AnimoUI.TogglePanel(Panels.Settings);
			AnimoUI.SettingsPanel.ControlsPanel.IsShowing = false;
		}
	}
}
