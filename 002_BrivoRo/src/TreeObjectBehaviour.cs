/*
 * Binds the tree grid object's view to the TreeObject simulation type.
 */
using System;
using BrivoRo.Animo.Objects.Tree;

public class TreeObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(TreeObject);
}
