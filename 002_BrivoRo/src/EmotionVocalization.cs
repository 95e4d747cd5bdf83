using System;

/// <summary>
/// The speech parameter that Imogen's talking sound takes while she shows Emotion.
/// </summary>
[Serializable]
public class EmotionVocalization
{
    public ImogenEmotions Emotion;
    public FmodEventParam SpeechParameter;
}
