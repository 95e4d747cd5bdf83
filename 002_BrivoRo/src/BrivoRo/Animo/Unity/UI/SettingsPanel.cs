/*
 * Settings panel whose background blocker button closes open layers one at a time, controls
 * sub-panel first.
 */
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
	public class SettingsPanel : AnimoPanelElement
	{
		public Button Blocker;
		public ControlsPanel ControlsPanel;
		
		protected override void Awake()
		{
			base.Awake();
			if (Blocker)
				Blocker.onClick.AddListener(OnBackgroundClicked);
		}

		private void OnBackgroundClicked()
		{
			// With no UI root present, it falls back to hiding itself directly.
			if (ControlsPanel.IsShowing)
				ControlsPanel.IsShowing = false;
			else if (AnimoUI)
				AnimoUI.ShowPanel(Panels.None);
			else
				IsShowing = false;
		}
	}
}
