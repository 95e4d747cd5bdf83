using System;
using UnityEngine;

/// <summary>
/// Lets the field be edited in the inspector only outside play mode.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class EditModeOnlyAttribute : PropertyAttribute
{
}
