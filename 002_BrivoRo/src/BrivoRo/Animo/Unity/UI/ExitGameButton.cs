/*
 * Quits the application when clicked; the Unity editor ignores Application.Quit.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class ExitGameButton : AnimoButtonElement
    {
        protected override void OnButtonClick()
        {
            Application.Quit();
        }
    }
}
