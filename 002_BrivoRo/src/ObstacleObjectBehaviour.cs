/*
 * Keeps an obstacle's editor visual shown exactly when dev mode is on, rechecking every frame.
 */
using System;
using UnityEngine;
using BrivoRo.Animo.Objects.Obstacle;
using UnityEngine.Serialization;

public class ObstacleObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType { get => typeof(ObstacleObject); }

    [FormerlySerializedAs("editorVisual")]
    public GameObject EditorVisual;

    protected override void Update()
    {
        base.Update();

        // The visual is optional, and SetActive is called only when its state differs.
        if (EditorVisual != null && EditorVisual.gameObject.activeSelf != EditorPrefUtils.IsDevMode)
        {
            EditorVisual.gameObject.SetActive(EditorPrefUtils.IsDevMode);
        }
    }

}
