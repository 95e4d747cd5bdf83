/*
 * Shows a red score and a blue score as two digits each by writing a digit number into one shader
 * property on four renderers every frame. The property ID is resolved from Mat_NumberParameter on
 * Awake and again whenever inspector values change.
 */
using System;
using UnityEngine;

public class IslandScoreboard : MonoBehaviour
{
    public Renderer RedOnesRenderer;
    public Renderer RedTensRenderer;
    public Renderer BlueOnesRenderer;
    public Renderer BlueTensRenderer;

    public string Mat_NumberParameter;

    [NonSerialized] private int _numberParamId;

    public int BlueScore;
    public int RedScore;

    private void Awake() => _numberParamId = Shader.PropertyToID(Mat_NumberParameter);
    private void OnValidate() => _numberParamId = Shader.PropertyToID(Mat_NumberParameter);

    private void Update()
    {
        // A zero digit is sent as 10. Only the last two digits are kept, so a score of 105 sends 5
        // for the ones and 10 for the tens.
        static int DigitSlot(int value) => value == 0 ? 10 : value;
        
        var redOnesValue = RedScore % 10;
        var redTensValue = RedScore % 100 / 10;

        var blueOnesValue = BlueScore % 10;
        var blueTensValue = BlueScore % 100 / 10;

        RedOnesRenderer.material.SetInt(_numberParamId, DigitSlot(redOnesValue));
        RedTensRenderer.material.SetInt(_numberParamId, DigitSlot(redTensValue));
        BlueOnesRenderer.material.SetInt(_numberParamId, DigitSlot(blueOnesValue));
        BlueTensRenderer.material.SetInt(_numberParamId, DigitSlot(blueTensValue));
    }
}
