/*
 * Button that flips between windowed and full-screen-window modes; any other current mode becomes
 * full-screen window.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
	public class ToggleFullScreenButton : AnimoButtonElement
	{
		protected override void OnButtonClick() {
			Screen.fullScreenMode = Screen.fullScreenMode == FullScreenMode.FullScreenWindow ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow;
		}
	}
}
