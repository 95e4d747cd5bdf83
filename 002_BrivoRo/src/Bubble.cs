/*
 * Base for clickable world bubbles. Update pushes the hover flag into the Animator every frame,
 * and Click fires the clicked trigger before returning whatever the subclass's OnClick reports.
 */
using UnityEngine;

public abstract class Bubble : MonoBehaviour
{
    public Animator Animator;
    [AnimatorParameter]
    public int Anim_Clicked;
    [AnimatorParameter]
    public int Anim_IsHovered;

    public virtual bool IsHovered { get; set; }

    public void OnHoverExit() => IsHovered = false;
    public void OnHoverEnter() => IsHovered = true;

    public virtual void Update()
    {
        Animator.TrySetBool(Anim_IsHovered, IsHovered);
    }

    public bool Click()
    {
        Animator.TrySetTrigger(Anim_Clicked);
        return OnClick();
    }

    protected abstract bool OnClick();
}
