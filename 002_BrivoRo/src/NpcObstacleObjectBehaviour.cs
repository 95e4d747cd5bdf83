/*
 * Shows the NPC obstacle's editor visual only in dev mode, checked once in Start after the base
 * start.
 */
using System;
using BrivoRo.Animo.Objects.NpcObstacle;
using UnityEngine;

public class NPCObstacleObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType { get => typeof(NpcObstacleObject); }

    public GameObject editorVisual;

    protected override void Start()
    {
        base.Start();

        editorVisual.gameObject.SetActive(EditorPrefUtils.IsDevMode);
    }

}
