/*
 * On click, raises OnClick with itself as the argument; its tooltip offers to add a reward or
 * penalty.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public class AddRewardButton : AnimoButtonElement
    {
        public event System.Action<AddRewardButton> OnClick;
        protected override void OnButtonClick()
        {
            OnClick?.Invoke(this);
        }

        public override string ToolTip => "Add Reward or Penalty";
    }
}
