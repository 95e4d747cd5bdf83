/*
 * Button that toggles the global vision display; its tooltip names what the next click will do.
 */
namespace BrivoRo.Animo.Unity.UI
{
	public class VisionButton : AnimoButtonElement
	{
		public override string ToolTip => GlobalVisionShader.IsVisionEnabled ? "Hide Vision" : "Show Vision";
		
		protected override void OnButtonClick() {
			GlobalVisionShader.IsVisionEnabled = !GlobalVisionShader.IsVisionEnabled;
		}
	}
}
