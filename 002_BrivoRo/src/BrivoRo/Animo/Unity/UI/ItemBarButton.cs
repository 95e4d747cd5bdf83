/*
 * Opens or closes the item panel when clicked, with the tooltip Item Menu.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public class ItemBarButton : AnimoButtonElement
    {
        protected override void OnButtonClick()
        {
            AnimoUI.TogglePanel(Panels.Item);
        }

        public override string ToolTip => "Item Menu";
    }
}
