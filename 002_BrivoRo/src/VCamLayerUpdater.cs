/*
 * While enabled, this replaces the culling mask of the output camera of the level editor's
 * Cinemachine brain with LayerMask. It restores the replaced mask when disabled or when the brain
 * changes. TryActivate runs on enable and every Update, edit mode included, and TryDeactivate
 * undoes it. _previousMask holds the saved mask and also marks whether an override is in place.
 */
using Cinemachine;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(CinemachineVirtualCamera))]
public class VCamLayerUpdater : MonoBehaviour
{
    public LayerMask LayerMask;
    public bool ShouldEnable = true;
    
    private int? _previousMask;
    public CinemachineVirtualCamera VCam;
    public CinemachineBrain TargetBrain;

    private void OnEnable()
    {
        if (!VCam) VCam = GetComponent<CinemachineVirtualCamera>();
        TryActivate();
    }

    private void Update() => TryActivate();

    void TryActivate()
    {
        if (!isActiveAndEnabled)
        {
            TryDeactivate();
            return;
        }

        var editor = LevelEditor.Instance;
        var cameraController = editor ? editor.CameraController : null;
        var brain = cameraController ? cameraController.Brain : null;
        // A different brain, or none, first gets its original mask back before the new one is
        // taken over.
        if (TargetBrain != brain)
        {
            TryDeactivate();
        }

        TargetBrain = brain;
        if (TargetBrain == null) return;
        
        var prevMask = TargetBrain.OutputCamera.cullingMask;
        // The first activation saves the camera's own mask for restoring; later frames rewrite
        // LayerMask only if the mask was changed elsewhere. With ShouldEnable false, nothing is
        // saved or written.
        if (_previousMask == null && ShouldEnable)
        {
            _previousMask = prevMask;
            TargetBrain.OutputCamera.cullingMask = LayerMask;
        }
        else if ((int) LayerMask != prevMask && ShouldEnable)
        {
            TargetBrain.OutputCamera.cullingMask = LayerMask;
        }
    }

    void TryDeactivate()
    {
        // Restores only when a mask was saved; both fields are cleared either way, so the next
        // activation saves afresh.
        if (TargetBrain && _previousMask != null)
            TargetBrain.OutputCamera.cullingMask = _previousMask.Value;
        _previousMask = null;
        TargetBrain = null;
    }
    
    private void OnDisable()
    {
        TryDeactivate();
    }
}
