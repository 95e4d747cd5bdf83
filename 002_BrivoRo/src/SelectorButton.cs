/*
 * UI element that re-raises pointer enter and exit as a HoverChanged flag and the start of a drag
 * as DragStarted, for listeners subscribed in code.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectorButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler
{
    public Image Icon;
    public TextMeshProUGUI TextMesh;
    public Button Button;

    public event Action<bool> HoverChanged;
    public event Action DragStarted;

    public void OnBeginDrag(PointerEventData eventData)
    {
        DragStarted?.Invoke();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        HoverChanged?.Invoke(true);
    }


    public void OnPointerExit(PointerEventData eventData)
    {
        HoverChanged?.Invoke(false);
    }

    private void OnValidate()
    {
        // When Button is unassigned in the editor, it is filled from this object or its children.
        if (Button == null) Button = GetComponentInChildren<Button>();
    }
}
