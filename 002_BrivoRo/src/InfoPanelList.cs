/*
 * Holds the buttons of one info panel list and the selected button, and sets each button's
 * visibility every frame.
 */
using System.Collections.Generic;

using UnityEngine;

using BrivoRo.Animo.Unity.UI;

public class InfoPanelList : AnimoUIElement 
{
    public InfoPanelListButton SelectedButton;

    public List<InfoPanelListButton> Buttons = new();
    
    public Transform ButtonAnchor;

    public void OnButtonClick(InfoPanelListButton button)
    {
        SelectedButton = button;
        
    }

    public void Update()
    {
        // A selection that later stops showing is kept; only a null or destroyed selection is
        // replaced by the first showable button.
        if (SelectedButton == null)
            SelectedButton = Buttons.Find(it => it && it.ShouldShow);

        foreach (var button in Buttons)
        {
            var isShowing = button.ShouldShow;
            button.IsShowing = isShowing;
        } 
    }

    
}
