/*
 * Each frame places this object at the world position of a fixed grid cell. With no active level,
 * it stays where it is.
 */
using UnityEngine;

public class GridPositionTracker : MonoBehaviour
{
    [GridPosition]
    [SerializeField]
    private Vector3Int PositionToTrack;

    private void Update()
    {
        var level = LevelManager.Instance.Level;

        if (level == null)
            return;
        
        transform.position = level.View.GridToWorldPosition(PositionToTrack.ToAnimo());
    }
}
