/*
 * Serializable bundle of a salamander Animator and the int parameter IDs, marked
 * AnimatorParameter, that other code uses to drive it.
 */
using System;
using UnityEngine;

[Serializable]
public class SalamanderAnimation
{
    public Animator Animator;

    [AnimatorParameter] public int Walk;
    [AnimatorParameter] public int Stun;
    [AnimatorParameter] public int Silence;
    [AnimatorParameter] public int StepDown;
    [AnimatorParameter] public int Jump;
    [AnimatorParameter] public int Asleep;
    [AnimatorParameter] public int WalkFail;
    [AnimatorParameter] public int Spit;
    [AnimatorParameter] public int HasBeenFed;
}
