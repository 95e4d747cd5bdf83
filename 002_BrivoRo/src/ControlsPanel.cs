/*
 * Empty UI element type; its behaviour comes from AnimoUIElement.
 */
using BrivoRo.Animo.Unity.UI;

public class ControlsPanel : AnimoUIElement
{
}
