/*
 * Shows an interaction's icon, copied again every frame so Action changes appear at once, and uses
 * its name as tooltip.
 */
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class ActionBadge : AnimoUIElement
    {
        public InteractionInfo Action;
        public Image ActionImage;

        private void Update()
        {
            ActionImage.sprite = Action.Icon;
        }

        public override string ToolTip => Action.Name;
    }
}
