/*
 * Exposes a snowball's animator parameters and turns Unity's OnAnimatorMove callback into an
 * AnimatorMoved event, so a listener applies the root motion itself.
 */
using System;
using UnityEngine;
public class LargeSnowballAnimation : MonoBehaviour
{
    public Animator Animator;

    [Header("Movement")]
    [AnimatorParameter] public int MoveForward;
    [AnimatorParameter] public int MoveY;
    [AnimatorParameter] public int MoveFail;
    [AnimatorParameter] public int PushedOnSnowball;
    
    public event Action AnimatorMoved;

    void OnAnimatorMove()
    {
        AnimatorMoved?.Invoke();
    }

}
