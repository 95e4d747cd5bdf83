/*
 * Shows the assigned tooltip object while the pointer is over this UI element and hides it on
 * exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipShower : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private GameObject tooltip;

    public void OnPointerEnter(PointerEventData eventData)
    {
        tooltip.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        tooltip.SetActive(false);
    }
}
