using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class SoundToggle :  MonoBehaviour
{
    [FormerlySerializedAs("SoundButton")]
    public Toggle ToggleButton;

    [AnimatorParameter] private static readonly int Anim_IsOn = Animator.StringToHash("IsOn");

    private Animator _soundToggleAnimator;

    /// <summary>
    /// The animator is synced to the toggle's starting state before the listener is attached, so
    /// startup does not mute audio or send analytics.
    /// </summary>
    void Awake()
    {
        _soundToggleAnimator = ToggleButton.GetComponent<Animator>();
        _soundToggleAnimator.SetBool(Anim_IsOn, ToggleButton.isOn);
        ToggleButton.onValueChanged.AddListener(SetSoundOn);
    }

    private void SetSoundOn(bool isOn)
    {
        AudioManager.IsMuted = !isOn;
        _soundToggleAnimator.SetBool(Anim_IsOn, isOn);
        Analytics.SoundToggle(isOn);
    }

    private void Update()
    {
        // Polled each frame so mute changes made elsewhere show on the toggle, without firing
        // SetSoundOn, which is for the player's clicks.
        ToggleButton.SetIsOnWithoutNotify(!AudioManager.IsMuted);
        _soundToggleAnimator.SetBool(Anim_IsOn, ToggleButton.isOn);
    }
}
