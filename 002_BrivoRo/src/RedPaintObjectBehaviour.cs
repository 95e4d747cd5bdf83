using System;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Paint;
using UnityEngine;

/// <summary>
/// Links the red paint simulation object to its view.
/// </summary>
public class RedPaintObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(RedPaintObject);
}
