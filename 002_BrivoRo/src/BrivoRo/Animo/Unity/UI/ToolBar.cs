/*
 * UI element holding only a serialized list of tool buttons.
 */
using System.Collections.Generic;

namespace BrivoRo.Animo.Unity.UI
{
	public class ToolBar : AnimoUIElement
	{
		public List<ToolButton> ToolButtons;
	}
}
