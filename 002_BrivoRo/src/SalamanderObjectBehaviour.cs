/*
 * Binds the salamander grid object's view to the SalamanderObject simulation type.
 */
using System;
using BrivoRo.Animo.Objects.Salamander;

public class SalamanderObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(SalamanderObject);
}
