using UnityEngine;

namespace BrivoRo.Animo.Extensions
{
    /// <summary>
    /// A compass a character has an affinity for, listed in its CharacterVision.
    /// </summary>
    public class CompassAsset : ScriptableObject
    {
    }
}
