/*
 * Copies the world position and rotation, and optionally the scale, of the level editor's camera
 * controller onto this object. It does this in whichever of Update, FixedUpdate and LateUpdate are
 * enabled, and from OnValidate when UpdateInEditMode is set.
 */
using UnityEngine;

public class MainCameraTracker : MonoBehaviour
{
    [Header("Update Step")]

    [Tooltip("Use this if you want the update to happen before the Animations")]
    public bool TrackOnUpdate = true;
    [Tooltip("Use this if you want the update to happen during physics calculations")]
    public bool TrackOnFixedUpdate = true;
    [Tooltip("Use this if you want the update to happen after the animations")]
    public bool TrackOnLateUpdate = true;
    [Header("Components")]
    public bool TrackPosition = true;
    public bool TrackRotation = true;
    public bool TrackScale = false;
    public bool UpdateInEditMode = false;

    /// <summary>
    /// Looked up again on every access, so it follows whatever camera controller the current
    /// LevelEditor holds; null when there is no LevelEditor instance.
    /// </summary>
    public Transform Target => LevelEditor.Instance?.CameraController.transform;

    void DoTrack()
    {
        // The class lacks ExecuteInEditMode, so in the editor outside play mode only OnValidate
        // can reach this, and it still returns unless UpdateInEditMode is set.
        if (!UpdateInEditMode && Application.isEditor && !Application.isPlaying)
            return;

        if (!Target) return;
        
        if (TrackPosition) transform.position = Target.position;
        if (TrackRotation) transform.rotation = Target.rotation;
        // lossyScale is world scale but is written to localScale, so the sizes match only when
        // this object's parent is unscaled.
        if (TrackScale) transform.localScale = Target.lossyScale;
    }

    private void Update()
    {
        if (TrackOnUpdate) DoTrack();
    }

    void LateUpdate()
    {
        if (TrackOnLateUpdate) DoTrack();
    }

    void OnValidate()
    {
        if (UpdateInEditMode) DoTrack();
    }
    
    void FixedUpdate()
    {
        if (TrackOnFixedUpdate) DoTrack();
    }
}
