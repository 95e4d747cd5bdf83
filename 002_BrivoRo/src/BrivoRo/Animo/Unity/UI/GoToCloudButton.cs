/*
 * Closes any open panel, then opens the training cloud; whichever mode the level manager is in,
 * the click ends in OpenCloud.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public class GoToCloudButton : AnimoButtonElement
    {
        protected override void OnButtonClick()
        {
            if (AnimoUI.IsPanelOpen) AnimoUI.ShowPanel(Panels.None);
            if (LevelManager.Mode == LevelManagerModes.TrainingCloud) LevelManager.OpenCloud();
            else LevelManager.OpenCloud();
        }

        public override string ToolTip => "Training Cloud";
    }
}
