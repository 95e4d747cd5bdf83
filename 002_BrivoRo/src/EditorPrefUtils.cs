using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public static class EditorPrefUtils
{
    public static bool IsDevMode
    {
        get;
        set;
    }

    public static bool IsDemoMode { get; set; } = true;

    public static bool SelectHierarchyOnGameSelect { get; set; }

#if UNITY_EDITOR
    private static System.Action _onSelectionChanged;
#endif

    public static void SelectObject(Component behaviour)
    {
#if UNITY_EDITOR
        if (!behaviour) return;
        if (Application.isPlaying)
        {
            Selection.activeGameObject = behaviour.gameObject;
        }
        else
        {
            // Only the latest object's handler stays subscribed.
            Selection.selectionChanged -= _onSelectionChanged;
            _onSelectionChanged = () =>
            {
                if (SelectHierarchyOnGameSelect && Application.isPlaying)
                    HierarchySelectionHistory.Instance.SelectObject(behaviour.gameObject);
            };
            Selection.selectionChanged += _onSelectionChanged;
        }
#endif
    }
}
