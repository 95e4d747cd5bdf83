/*
 * Copies a chosen Target's world position and rotation, and optionally its scale, onto this object
 * in each enabled update step. ExecuteInEditMode lets the update callbacks reach DoTrack in the
 * editor, but outside play mode it does nothing unless UpdateInEditMode is set.
 */
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class Tracker : MonoBehaviour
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
    /// Keeps references saved under the old field name target.
    /// </summary>
    [FormerlySerializedAs("target")] 
    public Transform Target;

    void DoTrack()
    {
        // Outside play mode in the editor, only UpdateInEditMode lets tracking run.
        if (!UpdateInEditMode && Application.isEditor && !Application.isPlaying)
            return;

        if (!Target) return;
        
        if (TrackPosition) transform.position = Target.position;
        if (TrackRotation) transform.rotation = Target.rotation;
        // lossyScale is world scale written into localScale, so the sizes match only when this
        // object's parent is unscaled.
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
