/*
 * Binds a UI slider to the volume of one FMOD bus, named by its path, while the component is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioBusSlider : MonoBehaviour
{
    public string BusName = "bus:/Music";

    public Slider Slider;

    private void OnEnable()
    {
        var vol = AudioManager.Instance.GetBusVolume(BusName);
        Slider.value = vol;
        // The listener is added after the initial value is set, so loading the value does not
        // write it straight back to the bus.
        Slider.onValueChanged.AddListener(OnValueUpdate);
    }

    private void OnValueUpdate(float volume)
    {
        AudioManager.SetBusVolume(BusName, volume);
    }


    private void OnDisable()
    {
        Slider.onValueChanged.RemoveListener(OnValueUpdate);
    }
}
