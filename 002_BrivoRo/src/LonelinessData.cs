/*
 * Gives the loneliness gain per step for an agent count. One agent uses the first rate, and counts
 * past the array's end reuse the last rate (with 3 rates, 10 agents use index 2).
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Animo/Loneliness")]
public class LonelinessData : ScriptableObject
{
    [Tooltip("Loneliness gain per step for each amount of agents available.")]
    [SerializeField]
    private float[] GainRates;

    public float GainRate(int agentCount)
    {
        agentCount = Mathf.Min(agentCount - 1, GainRates.Length - 1);
        return GainRates[agentCount];
    }
}
