/*
 * Each frame, in edit mode too, sets this rect's height to the assigned child's height and
 * rebuilds its layout at once; nothing happens while no child is set.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform)), ExecuteInEditMode]
public class ChildSizeMatcher : MonoBehaviour
{
    public RectTransform Child = null;

    public RectTransform RectTransform => (RectTransform)transform;

    private void Update()
    {
        if (Child)
        {
            RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Child.rect.height);
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform);
        }
    }
}
