using System;
using UnityEngine;

/// <summary>
/// Edits a Vector2 as a range (x the minimum, y the maximum) with a two-handled slider.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class MinMaxSliderAttribute : PropertyAttribute
{
}
