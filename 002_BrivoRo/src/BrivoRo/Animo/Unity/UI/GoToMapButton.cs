/*
 * Opens the world map through the level manager when clicked.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public class GoToMapButton : AnimoButtonElement
    {
        protected override void OnButtonClick()
        {
            LevelManager.OpenWorldMap();
        }

        public override string ToolTip => "World Map";
    }
}
