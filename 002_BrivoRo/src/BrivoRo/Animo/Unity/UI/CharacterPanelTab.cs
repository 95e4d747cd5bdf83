/*
 * Base for character panel sub-panels, each naming the tab that shows it.
 */
namespace BrivoRo.Animo.Unity.UI {
    public abstract class CharacterPanelTab : AnimoUIElement {
        #region Public Properties

        public abstract CharacterPanelTabs Tab { get; }

        #endregion
    }
}
