/*
 * Button with the tooltip Edit Name that raises OnClick with itself, leaving the edit to whoever
 * subscribes.
 */
using System;

namespace BrivoRo.Animo.Unity.UI
{
    public class NameEditButton : AnimoButtonElement
    {
        public event Action<NameEditButton> OnClick;

        protected override void OnButtonClick() => OnClick?.Invoke(this);

        public override string ToolTip => "Edit Name";
    }
}
