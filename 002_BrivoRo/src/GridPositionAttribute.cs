/*
 * Field-only marker attribute that carries no data of its own.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class GridPositionAttribute : PropertyAttribute
{
    public GridPositionAttribute() { }
}
