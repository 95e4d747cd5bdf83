using System;
using UnityEngine;

/// <summary>
/// Shows an enum field's members with their numbers in the inspector.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class NumberedAttribute : PropertyAttribute
{
}
