/*
 * Mirrors a husk-mode display into an Animator every frame. It sets an active flag from IsShowing
 * and a flag while the current dialogue phrase's action is LookAtBillboard, and Unlock fires a
 * one-shot trigger.
 */
using UnityEngine;

namespace BrivoRo.Animo
{
    public class HuskUnlockMode : MonoBehaviour
    {
        public Animator Animator;

        [AnimatorParameter] public int Anim_IsActive;
        [AnimatorParameter] public int Anim_IsLookingAtBillboard;
        [AnimatorParameter] public int Anim_Unlock;

        public bool IsShowing { get; set; }

        void Update()
        {
            Animator.TrySetBool(Anim_IsActive, IsShowing);
            // CurrentPhrase can be null between phrases; the null-conditional then yields null, so
            // the comparison is false.
            bool isLookingAtBillboard = DialogueManager.Instance.CurrentPhrase?.Action == PhraseActions.LookAtBillboard;
            Animator.TrySetBool(Anim_IsLookingAtBillboard, isLookingAtBillboard);
        }

        public void Unlock()
        {
            Animator.TrySetTrigger(Anim_Unlock);
        }
    }
}
