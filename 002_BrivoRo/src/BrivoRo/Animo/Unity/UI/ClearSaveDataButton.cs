/*
 * A button that clears save data only on the third click. The first two clicks just advance
 * Attempts, which Update turns into a stronger warning label. Clicks do nothing while the system
 * is installing, and disabling the button resets the count.
 */
using TMPro;

namespace BrivoRo.Animo.Unity.UI {
    public class ClearSaveDataButton : AnimoButtonElement {

        #region Child Reference

        public TextMeshProUGUI Text;
        
        #endregion

        #region Public Properties
            
        public int Attempts { get; set; }

        #endregion


        #region Private Properties

        private bool IsInstalling => AnimoSystem.SystemState == AnimoSystemStates.Installing;

        #endregion
        
        #region Overrides of AnimoElement
            
        protected override async void OnButtonClick() {
            if(IsInstalling) return; 
            // Attempts goes 0 to 1 ("Are You Sure?"), then 1 to 2 ("Application will Quit. OK?"),
            // and the third click, with Attempts at 2, clears.
            if (Attempts < 2) {
                Attempts ++;
                return;
            }
            AnimoSystem.ClearSaveData();
        }
            
        #endregion

        #region Engine Hooks

        protected override void OnDisable() {
            base.OnDisable();
            // Resets so that closing and reopening the button starts the confirmation over.
            Attempts = 0;
        }

        void Update() {
            if(!Text) return;
            // The installing message overrides the attempt-based label.
            Text.text = IsInstalling ? "Can't Clear Save Data Right Now" :
                Attempts switch {
                    2 => "Application will Quit. OK?",
                    1 => "Are You Sure?",
                    _ => "Clear Save Data",
                };
        }
        
        #endregion
    }
}
