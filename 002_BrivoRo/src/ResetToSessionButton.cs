/*
 * A button whose tooltip offers to revert to this session.
 */
using BrivoRo.Animo.Unity.UI;

public class ResetToSessionButton : AnimoButtonElement
{
    public override string ToolTip => "Revert to this session";

    protected override void OnButtonClick()
    {
    }
}
