/*
 * Shows its highlight object only while a level editor exists, is in multi-cloud mode and names
 * this component's Level as the highlighted one. This is rechecked in LateUpdate every frame.
 */
using UnityEngine;

public class LevelHighlightController : MonoBehaviour
{
    public Level Level;

    [SerializeField] private GameObject Highlight;

    private void LateUpdate()
    {
        var instance = LevelEditor.Instance;
        var highlighted = instance
            && instance.HighlightedLevel
            && Level == instance.HighlightedLevel
            && instance.LevelManager.Mode == LevelManagerModes.MultiCloud;

        Highlight.SetActive(highlighted);
    }
}
