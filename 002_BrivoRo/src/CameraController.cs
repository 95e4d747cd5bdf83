/*
 * Drives a Cinemachine rig with two modes, standard and training, from one zoom value in 0..1. For
 * each mode, zoom sets the dolly cart's path position, the scale of the cart's parent and the
 * camera's field of view. Each LateUpdate does five things in order: it refreshes the follow
 * target's clamp bounds, activates the camera of the current mode, folds queued scroll input from
 * DeltaZoom into a target zoom, smooth-damps toward it, and moves Center along any world blend.
 * During a Cinemachine blend, or on the frame the mode switches, scale and FOV are mixed from both
 * modes' curves so they do not jump. Focus hands a transform to CameraTarget; BlendTo instead
 * detaches it and moves Center over time, raising BlendStarted and BlendCompleted.
 */
using System;
using Cinemachine;
using BrivoRo.Animo.Numerics;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(CinemachineBrain))]
public class CameraController : MonoBehaviour
{
    [SerializeField]
    private AnimationCurve WorldBlendCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    
    /// <summary>
    /// Curves are evaluated at the zoom value; with the defaults, zoom 0 gives scale 0.3 and FOV
    /// 60, and zoom 1 gives scale 1.5 and FOV 20.
    /// </summary>
    [Serializable]
    public class CameraMode
    {
        public CinemachineVirtualCamera Camera;
        public CinemachineDollyCart Cart;
        public AnimationCurve ScaleCurve = AnimationCurve.Linear(0, 0.3f, 1, 1.5f);
        public AnimationCurve FOVCurve = AnimationCurve.Linear(0, 60, 1, 20);
    }
    
    public LevelEditor LevelEditor;
    
    [SerializeField]
    public CinemachineBrain Brain;
    
    [SerializeField] 
    private Transform Center;
    
    [SerializeField]
    private CameraTarget FixedFollowTarget;
    
    [FormerlySerializedAs("IslandCurves")]
    [SerializeField]
    private CameraMode StandardMode;
    
    [FormerlySerializedAs("CloudCurves")]
    [SerializeField]
    private CameraMode TrainingMode;

    
    public bool IsInTrainingView { get; set; }
    
    public GridPointerInteraction Interaction { get; set; }

    public Camera Camera => _brain.OutputCamera;
    
    private CameraMode Curves => IsInTrainingView ? TrainingMode : StandardMode;
    private CinemachineVirtualCamera FixedCamera => Curves.Camera;


    private bool _wasBlending;
    private float _blendTimer;
    private Vector3 _blendTargetPosition;
    private Vector3 _centerStartPosition;
    /// <summary>
    /// The blend length in seconds is the time of the curve's last key; the default
    /// EaseInOut(0,0,1,1) gives 1 second.
    /// </summary>
    private float BlendDuration => WorldBlendCurve[WorldBlendCurve.length - 1].time;


    public event Action BlendCompleted;
    public event Action BlendStarted;


    /// <summary>
    /// Clearing the follow target keeps CameraTarget from pulling against the Center move, and the
    /// zoom target returns to DefaultZoom.
    /// </summary>
    public void BlendTo(Vector3 position)
    {
        FixedFollowTarget.Follow(null);
        
        _wasBlending = true;
        _blendTargetPosition = position;

        _centerStartPosition = Center.position;
        _blendTimer = 0;
        
        BlendStarted?.Invoke();
        _targetZoom = DefaultZoom;
    }

    /// <summary>
    /// A null zoom keeps the current target zoom; a given zoom is clamped into 0..1.
    /// </summary>
    private void Focus(Transform target, float ? zoom = null)
    {
        FixedFollowTarget.Follow(target);
        
        if (zoom.HasValue)
            _targetZoom = Mathf.Clamp01(zoom.Value);
    }

    public void Focus(GridObjectBehaviour target, float? zoom = null)
    {
        // A null object passes null to Follow, which stops following.
        FixedFollowTarget.Follow(target is not null ? target.CameraPivotAnchor : null);
        
        if (zoom.HasValue)
            _targetZoom = Mathf.Clamp01(zoom.Value);
    }
    
    /// <summary>
    /// One shared helper transform is moved and followed, so a later call moves the point an
    /// earlier call was following.
    /// </summary>
    public void Focus(Vector3 position, float? zoom = null)
    {
        _ephemeralTarget.position = position;
        Focus(_ephemeralTarget, zoom);
    }

    private void Awake()
    {
        // The helper object is parented to LevelEditor, which must be assigned before Awake runs;
        // RequireComponent guarantees the brain lookup succeeds.
        var ephemeralPosition = new GameObject();
        ephemeralPosition.transform.parent = LevelEditor.transform;
        _ephemeralTarget = ephemeralPosition.transform;
        _brain = GetComponent<CinemachineBrain>();
    }
    
#region User Camera Limits

    [Header("User Camera Limits")]
    [Tooltip("Rate of smooth zoom interpolation.")]
    [SerializeField] private float ZoomSpeed = 1f;
    [Tooltip("Adjustment to raw scroll input.")]
    [SerializeField] private float ScrollMultiplier = 0.25f;
    [SerializeField] private float TrainingCloudRadius = 20;


    private const float DefaultZoom = 0.5f;
    
    private float _lastZoom = DefaultZoom;
    private float _zoom = DefaultZoom;
    private float _timeInZoom = 0;
    private float _targetZoom = DefaultZoom;

    private float _zoomVelocity = 0;

    /// <summary>
    /// Adds up time spent at one zoom. When the zoom value changes after more than 0.5 s, the
    /// previous zoom and its duration are reported. The comparison is exact, so while SmoothDamp is
    /// still moving the timer restarts almost every frame.
    /// </summary>
    private void CaptureZoomAnalytic()
    {
        _timeInZoom += Time.deltaTime;
        if (_lastZoom != _zoom)
        {
            if (_timeInZoom > 0.5f)
            {
                Analytics.ZoomLinger(_lastZoom, _timeInZoom);
            }

            _timeInZoom = 0;
        }

        _lastZoom = _zoom;
    }

    /// <summary>
    /// External input adds scroll deltas here; LateUpdate consumes and zeroes them once per frame.
    /// </summary>
    public Vector2 DeltaZoom;
    
#endregion
    
    private void LateUpdate()
    {
        UpdateFixedFollowTarget();
        
        var didSwitchMode = TryUpdateActiveCamera();

        //Slow Exponential
        var deltaZ = DeltaZoom;
        // The queue is cleared even when UI blocks input, so blocked scroll is dropped, not
        // deferred.
        DeltaZoom = Vector2.zero;
        
        if(!LevelEditor.GridInteraction.IsBlockedByUI)
        {
            // Positive scroll lowers zoom; for example, 0.25 × 120 / 1080 lowers the target by
            // about 0.028.
            _targetZoom -= ScrollMultiplier * deltaZ.y / Screen.height;
            _targetZoom = Mathf.Clamp01(_targetZoom);
        }
        
        // ZoomSpeed is passed as SmoothDamp's smoothing time, so a larger value makes the zoom
        // settle more slowly.
        _zoom = Mathf.SmoothDamp(_zoom, _targetZoom, ref _zoomVelocity, ZoomSpeed);
        
        CaptureZoomAnalytic();
        
        //Update Center Position
        bool isBlending = _blendTimer < BlendDuration;
        if (isBlending)
        {
            // The curve is evaluated at elapsed seconds, not at a fraction, which is why
            // BlendDuration is taken from the curve's last key.
            float normalizedBlend = WorldBlendCurve.Evaluate(_blendTimer);
            Center.position = Vector3.Lerp(_centerStartPosition, _blendTargetPosition, normalizedBlend);

            _blendTimer += Time.deltaTime;
        }
        else
        {
            // _wasBlending makes BlendCompleted fire only on the first frame after a blend started
            // by BlendTo has finished.
            if (_wasBlending)
            {
                BlendCompleted?.Invoke();
            }
            _wasBlending = false;
        }
        
        //Update Curves
        Curves.Cart.m_Position = _zoom;

        Curves.Cart.transform.parent.localScale = Vector3.one * GetScale(_zoom, didSwitchMode);
        FixedCamera.m_Lens.FieldOfView = GetFOV(_zoom, didSwitchMode);
        
        _didSwitchMode = false;
    }

    private bool _didSwitchMode;

    private CinemachineBrain _brain;
    private Transform _ephemeralTarget;

    /// <summary>
    /// The training camera's active flag serves as the record of the current mode; true is returned
    /// only on the frame the flags are flipped.
    /// </summary>
    private bool TryUpdateActiveCamera()
    {
        if (TrainingMode.Camera.gameObject.activeSelf == IsInTrainingView) return false;
        
        StandardMode.Camera.gameObject.SetActive(!IsInTrainingView);
        TrainingMode.Camera.gameObject.SetActive(IsInTrainingView);
        return true;
    }

    private float GetScale(float t, bool didSwitchMode)
    {
        // With no blend running and no switch this frame, only the current mode's curve is used.
        if (_brain.ActiveBlend == null && !didSwitchMode)
            return Curves.ScaleCurve.Evaluate(t);

        // On the switch frame the Cinemachine blend may not exist yet, so the fraction is 0 and
        // the outgoing mode's value is kept, avoiding a one-frame jump.
        float intro = NormalizedCameraBlend();
        float standard = StandardMode.ScaleCurve.Evaluate(t);
        float training = TrainingMode.ScaleCurve.Evaluate(t);

        return InterpolateMode(standard, training, intro);
    }

    private float GetFOV(float t, bool didSwitchMode)
    {
        if (_brain.ActiveBlend == null && !didSwitchMode)
            return Curves.FOVCurve.Evaluate(t);

        float intro = NormalizedCameraBlend();
        float standard = StandardMode.FOVCurve.Evaluate(t);
        float training = TrainingMode.FOVCurve.Evaluate(t);
        return InterpolateMode(standard, training, intro);
    }
        
    private float NormalizedCameraBlend()
    {
        if (_brain.ActiveBlend == null) return 0;
        
        // Fraction of the Cinemachine blend elapsed; for example, 0.3 s into a 1.2 s blend gives
        // 0.25.
        return _brain.ActiveBlend.TimeInBlend / _brain.ActiveBlend.Duration;
    }
        
    /// <summary>
    /// Interpolates from the mode being left toward the mode being entered, whichever direction the
    /// switch went.
    /// </summary>
    private float InterpolateMode(float standard, float training, float t)
    {
        if (IsInTrainingView)
        {
            return Mathf.Lerp(standard, training, t);
        }
            
        return Mathf.Lerp(training, standard, t);
    }

    private void UpdateFixedFollowTarget()
    {
        if (!LevelEditor) return;
        
        // In MultiCloud mode the target is kept within TrainingCloudRadius of the training cloud's
        // pivot; otherwise the larger grid side and the level centre set the bounds. With no
        // level, the previous bounds stay.
        if(LevelManager.Instance.Mode == LevelManagerModes.MultiCloud)
        {
            FixedFollowTarget.MaxDimension = TrainingCloudRadius;
            FixedFollowTarget.ClampCentre =  LevelManager.Instance.TrainingCloud.CameraPivotTarget.position;

        }
        else
        {
            Level level = LevelEditor.Level;
            if (level == null) return;
        
            Vec2Int gridSize = level.Grid.Size;
        
            FixedFollowTarget.MaxDimension = Mathf.Max(gridSize.X, gridSize.Z);
            FixedFollowTarget.ClampCentre = level.View.GetCentre();
        }
    }
}
