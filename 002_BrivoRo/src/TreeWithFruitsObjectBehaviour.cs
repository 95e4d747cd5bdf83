/*
 * Binds the fruiting tree's view to the TreeWithFruitsObject simulation type.
 */
using System;
using BrivoRo.Animo.Objects.TreeWithFruits;

public class TreeWithFruitsObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(TreeWithFruitsObject);
}
