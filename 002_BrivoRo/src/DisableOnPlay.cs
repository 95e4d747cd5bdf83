/*
 * Deactivates its GameObject whenever it is enabled in play mode; in edit mode the object stays
 * active.
 */
using UnityEngine;

public class DisableOnPlay : MonoBehaviour
{
    private void OnEnable()
    {
        if(Application.isPlaying)
            gameObject.SetActive(false);
    }
}
