/*
 * Sets the attached text's RectTransform height to the text's preferred height, leaving the width
 * unchanged; this runs every edit-mode Update, while in play mode FitToText must be called.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
[ExecuteInEditMode]
public class TMProSizeFitterUGUI : MonoBehaviour
{
    private TextMeshProUGUI text;
    
    public void FitToText()
    {
        if (!text) text = GetComponent<TextMeshProUGUI>();
        text.rectTransform.sizeDelta = new Vector2(text.rectTransform.sizeDelta.x, text.preferredHeight);
    }

    void Update()
    {
        if (Application.isPlaying)
            return;

        FitToText();
    }
}
