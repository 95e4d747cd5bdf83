/*
 * Each frame feeds an animator integer with a story state's AnimationId: the preview state when
 * one is set, otherwise the saved current state, otherwise 0.
 */
using UnityEngine;

public class StoryStateAnimatorInput : MonoBehaviour
{
    public Animator Animator = null;

    [SerializeField] StoryState PreviewStoryState;

    [ReadOnly, SerializeField] StoryState StoryState;

    [AnimatorParameter] public int Anim_StoryState;

    void Update()
    {
        StoryState = PreviewStoryState ? PreviewStoryState : CommonSaveData.GetCurrentStoryState();

        Animator.TrySetInteger(Anim_StoryState, StoryState?.AnimationId ?? 0);
    }
}
