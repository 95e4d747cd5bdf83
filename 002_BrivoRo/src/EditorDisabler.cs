/*
 * When added or reset in the editor, DisableKey defaults to the GameObject's name.
 */
using UnityEngine;

public class EditorDisabler : MonoBehaviour
{
    public string DisableKey;

    private void Reset()
        => DisableKey = name;
}
