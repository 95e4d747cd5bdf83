/*
 * Character panel with tabbed sub-panels. Each frame it finds the selected character's body in the
 * level and shows either the Animo or the Autonimo right-side layout. It shows only the sub-panel
 * whose Tab equals the current tab, and shows or hides the cosmetics and progress tab buttons from
 * UIState flags. The tab mapping is then updated. Tabs.Awake is called from Awake before any frame
 * reads the current tab.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI {
    public class CharacterPanel : AnimoPanelElement {

        #region Public Data
        
        public int Anim_IsStatusVisible;

        public TabMapping<CharacterPanelTabs> Tabs = new TabMapping<CharacterPanelTabs>();
        
        #endregion

        #region Child Reference

        public NaturePanel NaturePanel;

        public CosmeticsPanel CosmeticsPanel;

        public AnimoProgressPanel ProgressPanel;

        public CharacterNameField NameField;

        public GameObject AnimoRightSide;
        
        public GameObject AutonimoRightSide;

        #endregion

        #region Public Properties

        public CharacterPanelTabs CurrentTab {
            get=>Tabs.CurrentValue;
            set=>Tabs.CurrentValue = value;
        }
        
        #endregion


        #region Engine Hooks

        protected override void Awake() {
            base.Awake();
            Tabs.Awake();
        }

        #endregion

        #region Event Callbacks

        private void OnTabClick(PanelTabButton tabButton) => Tabs.CurrentTab = tabButton;

        #endregion
        
        protected override void Update() {
            base.Update();

            var aid = AnimoUI.SelectedCharacterId;
            var level = LevelManager.Level;
            var characterBehaviour = level? level.Controller.GetCharacterBehaviour(aid) : null;
            bool hasBody = characterBehaviour != null;
            var character = hasBody ? characterBehaviour.Character : null;
            // Uses the Autonimo layout when the body is in husk mode or its character forces
            // heuristic behaviour. With no body, or no level loaded, isHusk is false and the Animo
            // side shows.
            bool isHusk = hasBody && (characterBehaviour.IsInHuskMode || (character.ForceHeuristicBehaviour));
            // Each side object is optional, and a missing one is skipped.
            if(AnimoRightSide) AnimoRightSide.SetActive(!isHusk);
            if(AutonimoRightSide) AutonimoRightSide.SetActive(isHusk);

            Animator.TrySetBool(Anim_IsStatusVisible, AnimoUI.StatusPanel.IsShowingPanel);
            
            // Sub-panels compare their own Tab against the current tab, so at most one of the
            // three shows.
            NaturePanel.IsShowing = CurrentTab == NaturePanel.Tab;
            CosmeticsPanel.IsShowing = CurrentTab == CosmeticsPanel.Tab;
            ProgressPanel.IsShowing = CurrentTab == ProgressPanel.Tab;

            // Only the cosmetics and progress buttons are toggled here. Other tab buttons keep
            // their visibility.
            foreach (var (button,tab) in Tabs.Mappings) {
                if (tab == CharacterPanelTabs.Cosmetics)
                    button.IsShowing = UIState.Instance.IsCosmeticsTabEnabled;
                if (tab == CharacterPanelTabs.Progress)
                    button.IsShowing = UIState.Instance.IsProgressTabEnabled;
            }
            
            // Runs after the button visibility is set for this frame.
            Tabs.Update();
        }
    }
}
