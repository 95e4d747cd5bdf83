/*
 * Every late update, sets the animator's active flag by whether a tracked object exists and, if
 * one does, moves to that object's camera pivot anchor.
 */
using UnityEngine;

public class DiscoverObjectEffect : MonoBehaviour
{
    public Animator Animator = null;
    public GridObjectBehaviour TrackedObject = null;
    [AnimatorParameter(null)] public int Anim_IsActive;

    private void LateUpdate()
    {
        var anyObject = TrackedObject != null;
        Animator.TrySetBool(Anim_IsActive, anyObject);
        if(anyObject)
            transform.position = TrackedObject.CameraPivotAnchor.position;
    }
}
