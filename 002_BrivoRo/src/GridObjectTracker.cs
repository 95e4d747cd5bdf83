/*
 * Each frame copies the world position and rotation of the referenced grid object's behaviour onto
 * this transform. It does nothing when no level is active or the behaviour cannot be found.
 */
using BrivoRo.Animo;
using UnityEngine;

public class GridObjectTracker : MonoBehaviour
{
    [SerializeField] private GridObjectReference<GridObject> ObjectToTrack;

    private void Update()
    {
        var level = LevelManager.Instance.Level;
        if (!level)
            return;
        var objectBehavior = level.Controller.GetObjectBehaviour(ObjectToTrack.InstanceId);
        if (!objectBehavior)
            return;

        var sourceTransform = objectBehavior.transform;
        var destinationTransform = transform;
        
        destinationTransform.position = sourceTransform.position;
        destinationTransform.rotation = sourceTransform.rotation;
    }
}
