/*
 * Binds the tree sprout's view to the TreeSproutObject simulation type.
 */
using System;
using BrivoRo.Animo.Objects.TreeSprout;

public class TreeSproutObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(TreeSproutObject);
}
