/*
 * Animates fire from its FireObject. Each step pushes its normalized intensity, and each frame
 * reports the type id of whatever burns in the same cell.
 */
using System;
using UnityEngine;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Constants;

public class FireBehaviour : GridObjectBehaviour
{
    public override Type SimulationType { get => typeof(FireObject); }
    
    [Header("Fire Properties")]
    [AnimatorParameter][SerializeField] int Anim_Intensity;
    [AnimatorParameter][SerializeField] int Anim_IdOfBurningObject;

    public override void AfterStep()
    {
        base.AfterStep();

        var fire = (FireObject)GridObject;
        Animator.TrySetFloat(Anim_Intensity, fire.NormalizedIntensity);
    }

    protected override void Update()
    {
        base.Update();
        
        if (!GridObject.IsOnGrid)
        {
            Animator.TrySetInteger(Anim_IdOfBurningObject, 0); // 0 means fire is absent
            return;
        }

        // Picks the object in the fire's cell that can receive fire; if that object has no
        // behaviour, the id falls back to 0, the same value as absent fire.
        var burningObject = Grid.GetObjectAt(GridObject.Cell, x => x.Info.CanReceiveEffect(Effects.Fire));
        var behaviour = Level.Controller.GetObjectBehaviour(burningObject);

        Animator.TrySetInteger(Anim_IdOfBurningObject, behaviour ? (int)behaviour.ObjectInfo.TypeId : 0);
    }
}
