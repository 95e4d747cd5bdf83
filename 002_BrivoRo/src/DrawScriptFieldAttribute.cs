using System;
using UnityEngine;

/// <summary>
/// Draws the script field of the referenced asset beside the field in the inspector.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class DrawScriptFieldAttribute : PropertyAttribute
{
}
