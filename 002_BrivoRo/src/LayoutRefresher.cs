/*
 * Forces an immediate layout rebuild of this object's RectTransform every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayoutRefresher : MonoBehaviour
{
    void Update() 
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }
}
