/*
 * Drives a dog's view from its DogObject. It takes the held-item anchor and drop readiness from
 * DogAnimation and mirrors the dog's state into the Inspector each frame.
 */
using System;
using UnityEngine;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Numerics;

public class DogObjectBehaviour : ActorBehaviour
{
    public override Type SimulationType { get => typeof(DogObject); }
    public DogObject Dog { get => (DogObject)GridObject; }

    [ReadOnly][SerializeField] DogObject.States State;
    public DogAnimation Animation;
    public override ActorAnimation ActorAnimation => Animation;

    public override void OnDroppedOff()
    {
        // Dropping the dog makes its current cell its new home before the base clears the pickup.
        Dog.HomeCell = Dog.Cell;
        base.OnDroppedOff();
    }

    public override void SetIsSelected(bool isSelected)
    {
    }
    public override Transform ItemAnchor => Animation.ItemAnchor;
    public override bool ReadyToSwapHeldItem => Animation.CanDrop;

    protected override void Update()
    {
        base.Update();
        State = Dog.State;

        // DEBUG
        if(Dog.DebugPath != null && Level)
        {
            // Draws the debug path as red lines from the dog through the floor position of each
            // path cell.
            Vector3 start = transform.position;
            foreach(Vec2Int p in Dog.DebugPath)
            {
                Vector3 end = Level.View.CellToWorldGroundPosition(p, GroundCoordinateTypes.Floor);
                Debug.DrawLine(start, end, Color.red);
                start = end;
            }
        }
    }

    public override void AfterStep()
    {
        // Replaces the base AfterStep entirely, so the shared use, grid-height and variant
        // animator updates are not made for the dog.
        Animation.AfterStep();
    }

}
