/*
 * Turns a click into the OnClick event, passing this button so one handler can tell which remove
 * button was pressed.
 */
using System;

namespace BrivoRo.Animo.Unity.UI
{
    public class RemoveRewardButton : AnimoButtonElement
    {
        public event Action<RemoveRewardButton> OnClick;

        protected override void OnButtonClick()
        {
            OnClick?.Invoke(this);
        }

        public override string ToolTip => "Remove Reward or Penalty";
    }
}
