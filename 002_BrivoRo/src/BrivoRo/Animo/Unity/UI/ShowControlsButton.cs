/*
 * Button that opens the settings panel and shows its controls sub-panel, looking up the settings
 * panel among its parents if it is not assigned.
 */
namespace BrivoRo.Animo.Unity.UI
{
	public class ShowControlsButton : AnimoButtonElement
	{
		public SettingsPanel SettingsPanel;
		public override string ToolTip => "Controls";

		protected override void Awake()
		{
			base.Awake();
			if (!SettingsPanel)
				SettingsPanel = GetComponentInParent<SettingsPanel>();
		}

		protected override void OnButtonClick()
		{
			if (AnimoUI)
				AnimoUI.ShowPanel(Panels.Settings);
			SettingsPanel.ControlsPanel.IsShowing = true;
		}
	}
}
