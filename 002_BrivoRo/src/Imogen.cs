/*
 * Drives a character's Animator each frame from the dialogue system and save data. Emotion, tablet
 * state and position come from the current phrase and fall back to resting values, which phrases
 * marked as lasting overwrite. OnEnable seeds those resting values and the animator controller
 * from the current story state, except in the photo booth. It also subscribes to phrase starts and
 * replays a phrase already playing, while OnDisable removes the registration. Update also derives
 * a phase index from the unlocked character count and can turn FollowRoot toward the nearest level
 * character.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

public class Imogen : MonoBehaviour
{
    public Animator Animator;

    [Header("Settings")]
    public ImogenTabletStates RestingTabletState = ImogenTabletStates.None;
    public ImogenEmotions RestingEmotion = ImogenEmotions.Idle;
    public ImogenPositions RestingPosition = ImogenPositions.Laying;
    [HelpBox("The number of animo that need to be unlocked in order for the phase to happen")]
    public List<int> PhaseThresholds = new List<int>();
    /// <summary>
    /// Fraction of the remaining turn applied each frame by the slerp in Update, so the turning
    /// speed depends on frame rate.
    /// </summary>
    public float SlerpAmount = 0.1f;
    public bool IsPhotoBooth = false;
    public bool ForceState0 = false;

    [AnimatorParameter] public int Anim_Emotion;
    [AnimatorParameter] public int Anim_StoryState;
    [AnimatorParameter] public int Anim_TabletState;
    [AnimatorParameter] public int Anim_Position;
    [AnimatorParameter] public int Anim_IsTalking;
    [AnimatorParameter] public int Anim_IsHovered;
    [AnimatorParameter] public int Anim_OverrideAnimation;
    [AnimatorParameter] public int Anim_ImogenPhase;
    [AnimatorParameter] public int Anim_GlitchSmall;
    [AnimatorParameter] public int Anim_GlitchMedium;
    [AnimatorParameter] public int Anim_GlitchLarge;
    [AnimatorParameter] public int Anim_ForceState0;

    [Header("Follow Target")]
    [SerializeField] public bool FollowClosestCharacter;
    [ReadOnly, SerializeField] Transform Target;

    public Transform FollowRoot;

    Dialogue CurrentDialogue => DialogueManager.Instance?.CurrentDialogue;
    DialoguePhrase CurrentPhrase => DialogueManager.Instance?.CurrentPhrase;

    /// <summary>
    /// Each current value prefers the active phrase and falls back to the resting value when no
    /// phrase is playing or no dialogue manager exists.
    /// </summary>
    public ImogenTabletStates CurrentTabletState => CurrentPhrase?.TabletState ?? RestingTabletState;
    public ImogenEmotions CurrentEmotion => CurrentPhrase?.Emotion ?? RestingEmotion;
    public ImogenPositions CurrentPosition => CurrentPhrase?.Position ?? RestingPosition;
    /// <summary>
    /// 0 when no dialogue is active.
    /// </summary>
    public int CurrentAnimationOverride => CurrentDialogue != null ? CurrentDialogue.OverrideAnimation : 0;

    void OnValidate()
    {
        // Keeps thresholds ascending, so Update's loop, which keeps the last index reached, gives
        // the highest phase met.
        PhaseThresholds.Sort();
    }

    void OnEnable()
    {
        if (!IsPhotoBooth)
        {
            var state = CommonSaveData.GetCurrentStoryState();

            // Without a story state each resting value takes its default, and the animator
            // controller is left as assigned.
            RestingTabletState = state ? state.StartingTabletState : ImogenTabletStates.None;
            RestingEmotion = state ? state.StartingEmotion : ImogenEmotions.Idle;
            RestingPosition = state ? state.StartingPosition : ImogenPositions.Laying;

            var animator = state ? state.ImogenAnimator : null;
            if (animator) Animator.runtimeAnimatorController = animator;
        }

        // Without a dialogue manager only the resting values apply; nothing is registered, and
        // OnDisable returns the same way.
        if (!DialogueManager.Instance) return;

        DialogueManager.Instance.Imogens.Add(this);
        DialogueManager.Instance.DialoguePhraseStarted += OnPhraseStarted;
        // Replays the phrase already playing, so its lasting values and glitch trigger also reach
        // a component enabled mid-dialogue.
        if (DialogueManager.Instance.CurrentPhrase != null)
            OnPhraseStarted(DialogueManager.Instance.CurrentDialogue, DialogueManager.Instance.CurrentPhrase);
    }

    void OnDisable()
    {
        if (!DialogueManager.Instance) return;

        DialogueManager.Instance.Imogens.Remove(this);
        DialogueManager.Instance.DialoguePhraseStarted -= OnPhraseStarted;
    }

    /// <summary>
    /// Lets Update read IsTalking through the singleton instance under the type's own name.
    /// </summary>
    DialogueManager DialogueManager => DialogueManager.Instance;

    void Update()
    {
        var tabletState = CurrentTabletState;
        
        // While the Info panel is open and no tablet state is set, the animator shows reading; the
        // resting state itself is not changed.
        if (AnimoUI.Instance && AnimoUI.Instance.CurrentPanel == Panels.Info && tabletState == ImogenTabletStates.None) 
            tabletState = ImogenTabletStates.Reading;

        Animator.TrySetBool(Anim_ForceState0, ForceState0);
        Animator.TrySetInteger(Anim_Emotion, (int)CurrentEmotion);
        Animator.TrySetInteger(Anim_TabletState, (int)tabletState);
        Animator.TrySetInteger(Anim_Position, (int)CurrentPosition);
        Animator.TrySetInteger(Anim_OverrideAnimation, CurrentAnimationOverride);
        // Story state 0 is sent when no state is saved.
        Animator.TrySetInteger(Anim_StoryState, CommonSaveData.GetCurrentStoryState()?.AnimationId ?? 0);
        Animator.TrySetBool(Anim_IsTalking, DialogueManager.IsTalking);

        var unlockedCharacterCount = CommonSaveData.UnlockedCharacterCount;
        // Phase is the last index whose threshold is at or below the unlocked count, or -1 when
        // none is reached. Example: thresholds [3, 6, 10] with 7 unlocked give phase 1.
        var currentPhase = -1;
        for (var i = 0; i < PhaseThresholds.Count; i++)
        {
            if (PhaseThresholds[i] <= unlockedCharacterCount)
                currentPhase = i;
        }
        Animator.TrySetInteger(Anim_ImogenPhase, currentPhase);

        // World forward is the default, so with following off or no target the root eases back to
        // it.
        var direction = Vector3.forward;
        if (FollowClosestCharacter)
        {
            // The search runs only while no target is held, so a found target is kept until
            // destroyed even if another character comes closer.
            if (!Target) GetTarget();
            if (Target) direction = (Target.position - transform.position).normalized;
        }

        if (FollowRoot) FollowRoot.forward = Vector3.Slerp(FollowRoot.forward, direction, SlerpAmount);
    }

    void OnPhraseStarted(Dialogue dialogue, DialoguePhrase phrase)
    {
        // Lasting flags make the phrase's value the new resting value, so it persists after the
        // phrase ends.
        if (phrase.IsLastingEmotion) RestingEmotion = phrase.Emotion;
        if (phrase.IsLastingPosition) RestingPosition = phrase.Position;
        if (phrase.IsLastingTabletState) RestingTabletState = phrase.TabletState;

        // Only the three glitch actions fire triggers here; any other action is ignored.
        switch (phrase.Action)
        {
            case PhraseActions.Glitch_Small:
                Animator.TrySetTrigger(Anim_GlitchSmall);
                break;

            case PhraseActions.Glitch_Medium:
                Animator.TrySetTrigger(Anim_GlitchMedium);
                break;

            case PhraseActions.Glitch_Large:
                Animator.TrySetTrigger(Anim_GlitchLarge);
                break;
        }
    }

    void GetTarget()
    {
        var level = LevelManager.Instance.Level;
        if (!level)
        {
            // No level is loaded, so any previous target is cleared.
            Target = null;
            return;
        }

        Vector3 pos = transform.position;
        // The first character becomes the candidate, and each later one replaces it when its
        // squared distance to this object is smaller; squared distances keep the same order
        // without square roots. An empty list leaves Target null.
        foreach (var character in level.Controller.Characters)
        {
            if (!Target)
            {
                Target = character.transform;
                continue;
            }

            float d1 = (Target.transform.position - pos).sqrMagnitude;
            float d2 = (character.transform.position - pos).sqrMagnitude;
            if (d2 < d1) Target = character.transform;
        }
    }
}
