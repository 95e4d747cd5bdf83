using System;
using UnityEngine;

/// <summary>
/// Marks an int field that holds an animator parameter's hash. AnimatorField names the Animator field
/// whose parameters the inspector offers; null for the default one.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class AnimatorParameterAttribute : PropertyAttribute
{
    public readonly string AnimatorField;

    public AnimatorParameterAttribute(string animatorField = null)
    {
        AnimatorField = animatorField;
    }
}
