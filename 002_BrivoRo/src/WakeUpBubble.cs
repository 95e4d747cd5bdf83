/*
 * Shows a bubble over a character that is asleep or in an unlockable husk state. When clicked, it
 * either starts the level editor's unlock sequence or wakes the character up.
 */
using UnityEngine;

public class WakeUpBubble : Bubble
{
    public CharacterBehaviour CharacterBehaviour;
    void Awake()
    {
        if (!CharacterBehaviour) CharacterBehaviour = GetComponentInParent<CharacterBehaviour>();
    }

    public override void Update()
    {   
        base.Update();

        bool isInHusk = !LevelEditor.GetUnlockId(CharacterBehaviour).HasValue && CharacterBehaviour?.IsInHuskMode == true && CharacterBehaviour.CanBeUnlocked;
        bool isShowingHuskTip = LevelEditor.Instance?.HuskUnlockMode.IsShowing ?? false;
        
        // The bubble shows for a sleeping character, or for an unlockable husk while the husk tip
        // is hidden, and never while the character is picked up.
        bool isShowing = CharacterBehaviour.IsAsleep
            || (isInHusk && !isShowingHuskTip);
        isShowing &= !CharacterBehaviour.IsPickedUp;

        Animator.TrySetBool(Anim_IsActive, isShowing);
        // Only a bubble that shows takes the pointer.
        GetComponent<Collider>().enabled = isShowing;
        Animator.TrySetBool(Anim_IsInHusk, isInHusk);
    }

    [AnimatorParameter] public int Anim_IsActive;
    [AnimatorParameter] public int Anim_IsInHusk;

    protected override bool OnClick()
    {
        // Unlockable husks start the unlock sequence, which is skipped if no level editor exists;
        // any other click wakes the character, and the click is always reported as handled.
        if (this.CharacterBehaviour is {IsInHuskMode: true, CanBeUnlocked: true})
        { 
            LevelEditor.Instance?.StartUnlockingSequence(this.CharacterBehaviour.Character.CharacterId);
        }
        else LevelManager.Instance.WakeUpCharacter(this.CharacterBehaviour.Character.CharacterId);

        return true;
    }
}
