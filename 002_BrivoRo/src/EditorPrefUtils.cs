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
            Selection.selectionChanged += () =>
            {
                if (SelectHierarchyOnGameSelect && Application.isPlaying)
                    HierarchySelectionHistory.Instance.SelectObject(behaviour.gameObject);
            };
        }
#endif
    }
}
