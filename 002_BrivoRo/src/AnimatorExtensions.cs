using UnityEngine;

/// <summary>
/// Parameter setters that do nothing when the animator is missing or its controller lacks the parameter,
/// where the animator's own setters would log a warning. The id is the parameter's name hash.
/// </summary>
public static class AnimatorExtensions
{
    public static void TrySetBool(this Animator animator, int id, bool value)
    {
        if (HasParameter(animator, id)) animator.SetBool(id, value);
    }

    public static void TrySetFloat(this Animator animator, int id, float value)
    {
        if (HasParameter(animator, id)) animator.SetFloat(id, value);
    }

    /// <summary>
    /// Moves the parameter towards value, damped over dampTime seconds.
    /// </summary>
    public static void TrySetFloat(this Animator animator, int id, float value, float dampTime)
    {
        if (HasParameter(animator, id)) animator.SetFloat(id, value, dampTime, Time.deltaTime);
    }

    public static void TrySetInteger(this Animator animator, int id, int value)
    {
        if (HasParameter(animator, id)) animator.SetInteger(id, value);
    }

    public static void TrySetTrigger(this Animator animator, int id)
    {
        if (HasParameter(animator, id)) animator.SetTrigger(id);
    }

    public static void TryResetTrigger(this Animator animator, int id)
    {
        if (HasParameter(animator, id)) animator.ResetTrigger(id);
    }

    private static bool HasParameter(Animator animator, int id)
    {
        if (!animator) return false;
        foreach (var parameter in animator.parameters)
        {
            if (parameter.nameHash == id) return true;
        }

        return false;
    }
}
