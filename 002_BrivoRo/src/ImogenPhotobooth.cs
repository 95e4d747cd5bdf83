using UnityEngine;

/// <summary>
/// Its active state is driven by ImogenPortrait as the portrait's visibility flag.
/// </summary>
public class ImogenPhotobooth : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
