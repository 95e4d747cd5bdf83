namespace BrivoRo.Animo.Intents
{
    /// <summary>
    /// Decides between intents that contend for the same cell or object during a step; an
    /// ObjectInfo lists its kind's resolvers with their weights.
    /// </summary>
    public abstract class IntentConflictResolver
    {
    }
}
