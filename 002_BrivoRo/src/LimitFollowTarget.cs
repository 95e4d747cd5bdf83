/*
 * Each frame, moves this object away from its starting local position toward Target by up to
 * MaxDistance. For example, with the default curve, a target 5 units away and MaxTargetDistance 10
 * give t = 0.5, which gives an offset of 0.5.
 */
using UnityEngine;

public class LimitFollowTarget : MonoBehaviour
{
    public Transform Target;

    public float MaxDistance = 1f;
    public float MaxTargetDistance = 10f;
    public AnimationCurve LerpCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    public Vector3 Home;

    private void Awake()
    {
        // Offsets are always applied to this captured position, so they never build up from frame
        // to frame.
        Home = transform.localPosition;
    }

    private void Update()
    {
        if (!Target)
            return;

        var targetPositionLocal = transform.InverseTransformPoint(Target.position);
        var mag = targetPositionLocal.magnitude;
        var t = Mathf.InverseLerp(0f, MaxTargetDistance, mag);
        var curvedT = LerpCurve.Evaluate(Mathf.Clamp01(t));
        var offsetDistance = LerpCurve.Evaluate(curvedT) * MaxDistance;

        transform.localPosition = Home + (targetPositionLocal.normalized * offsetDistance);
    }
}
