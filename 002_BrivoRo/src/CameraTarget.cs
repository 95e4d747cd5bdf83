/*
 * Moves the point the camera follows across a horizontal plane at this object's height. Three
 * kinds of input can move it: lerping after a followed transform, pointer drags that keep the
 * grabbed world point under the pointer, and directional input with acceleration and deceleration.
 * Each Update first clamps the position to a circle around ClampCentre whose radius is
 * MaxDimension × CameraLimitMultiplier; CameraController sets both values every frame. Following
 * takes priority over dragging, and dragging over directional movement. Starting a drag or setting
 * a direction drops the follow target.
 */
using BrivoRo.Animo.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

public class CameraTarget : MonoBehaviour
{
    [FormerlySerializedAs("nonDragVelocity")]
    [ReadOnly, SerializeField]
    private Vector3 NonDragVelocity;
    
    public CameraController CameraController;
    public float MaxDimension { get; set; }
    public Vector3 ClampCentre { get; set; }
    private Camera Camera => CameraController.Camera;
    
    [Tooltip("Grid size will be multiplied by this amount to get camera limit.")]
    [SerializeField] private float CameraLimitMultiplier = 3;
    [SerializeField] private float FollowLerpAmount = 16;
    [SerializeField] private float NonDragMoveSpeed = 1;
    [SerializeField, Tooltip("Speed gain per second.")] 
    private float NonDragAcceleration = 1;
    [SerializeField, Tooltip("Speed gain per second.")] 
    private float NonDragDeceleration = 1;
    
    private bool _isDragging;
    private Vector3 _originalDragWorldPoint;

    private Vector3 _originalTargetDirectionFromCam;
    private Vector3 _nonDragMoveDirection;
    private Vector3 _oldPosition;

    private Transform _followTarget;

    public void Follow(Transform target) => _followTarget = target;

    /// <returns>True if the drag is starting on a plane, false otherwise.</returns>
    public bool OnDragStarted(Vector2 position)
    {
        Vector3? planePoint = GetPlanePoint(position);
        if (planePoint is not { } point) return false;
                    
        _originalDragWorldPoint = point;
        _originalTargetDirectionFromCam = (transform.position - Camera.transform.position).normalized;
                    
        _isDragging = true;
        _followTarget = null;
        
        return true;
    }

    public void OnDragMoved(Vector2 position)
    {
        Vector3? planePoint = GetPlanePoint(position);
        if (planePoint is not { } point) return;

        // The grabbed point is shifted by the offset between the camera and the pointer's current
        // plane hit. A ray is then cast from there along the stored direction, and where it meets
        // the plane becomes the new target position.
        var camOffset = Camera.transform.position - point; //How far the Camera has moved
        var newDragPoint = _originalDragWorldPoint + camOffset; //To keep the anchor consistent, we need to defer by the camera movement.
            
        //Recast
        var plane = new Plane(Vector3.up, transform.position);
        var ray = new Ray(newDragPoint, _originalTargetDirectionFromCam);
        plane.Raycast(ray, out float distance);
            
        transform.position = ray.GetPoint(distance);
    }

    private Vector3? GetPlanePoint(Vector2 position)
    {
        var plane = new Plane(Vector3.up, transform.position);
        Ray ray = Camera.ScreenPointToRay(new Vector3(position.x, position.y, 0));
        if (!plane.Raycast(ray, out float distance)) return null;

        return ray.GetPoint(distance);
    }
    
    public void OnDragCompleted() => _isDragging = false;

    public void SetMoveDirection(Vector2 direction)
    {
        float magnitude = direction.magnitude;
        
        // Directional input cancels following. The input is turned into camera-relative horizontal
        // movement, renormalized and scaled back to the input's length. For example, an input of
        // length 0.5 stays 0.5 whatever the camera's pitch, and a zero input gives a zero vector.
        _followTarget = null;
        _nonDragMoveDirection = direction.ToVector3XZ();
        _nonDragMoveDirection = Camera.transform.TransformDirection(_nonDragMoveDirection);
        _nonDragMoveDirection = Vector3.ProjectOnPlane(_nonDragMoveDirection, Vector3.up).normalized * magnitude;
    }

    /// <summary>
    /// Height is ignored when measuring. For example, MaxDimension 10 and multiplier 3 give a
    /// radius of 30, so an offset of 40 along X is pulled back to 30. A clamped position takes
    /// ClampCentre's height.
    /// </summary>
    private void ClampPosition()
    {
        Vector3 offset = transform.position - ClampCentre;
        offset.y = 0;

        float maxMagnitude = MaxDimension * CameraLimitMultiplier;
        
        if (offset.magnitude > maxMagnitude)
        {
            offset = offset.normalized * maxMagnitude;
            transform.position = new Vector3(offset.x, 0, offset.z) + ClampCentre;
        }
    }
    
    private void Update()
    {
        ClampPosition();

        if (_followTarget)
        {
            // The lerp factor scales with frame time; at 60 fps, 16 × 1/60 moves the target about
            // 27% of the remaining distance each frame.
            transform.position = Vector3.Lerp(transform.position, _followTarget.position, FollowLerpAmount * Time.deltaTime);
        }
        else if (_isDragging)
        {
            NonDragVelocity = Vector3.zero;
        }
        else
        {
            // A position change since the last frame that this branch did not make (a drag, clamp
            // or follow) cancels the built-up velocity.
            if (Vector3.Distance(transform.position, _oldPosition) > Mathf.Epsilon)
            {
                NonDragVelocity = Vector3.zero;
            }
            
            
            if (_nonDragMoveDirection.sqrMagnitude > Mathf.Epsilon)
            {
                //Apply Acceleration
                NonDragVelocity = Vector3.MoveTowards(NonDragVelocity, _nonDragMoveDirection * NonDragMoveSpeed, NonDragAcceleration * Time.deltaTime);

                transform.position += NonDragVelocity * Time.deltaTime;
            }
            else if (NonDragVelocity.sqrMagnitude > Mathf.Epsilon)
            {
                //Apply Deceleration
                NonDragVelocity = Vector3.MoveTowards(NonDragVelocity, Vector3.zero, NonDragDeceleration * Time.deltaTime);

                transform.position += NonDragVelocity * Time.deltaTime;
            }
            
            // Recording the position after this object's own movement keeps that movement from
            // counting as an outside change on the next frame.
            _oldPosition = transform.position;
        }
    }
}
