using System.Collections.Generic;

namespace BrivoRo.Animo.Intents
{
    /// <summary>
    /// Decides between intents that contend for the same cell or object during a step; an
    /// ObjectInfo lists its kind's resolvers with their weights. The resolvers of every kind
    /// involved are tried from the heaviest down; when none decides, no contender wins.
    /// </summary>
    public abstract class IntentConflictResolver
    {
        /// <summary>
        /// Adds the contenders that go ahead to winners (possibly none) and returns true, or
        /// returns false to leave the decision to the next resolver.
        /// </summary>
        public abstract bool Resolve(IReadOnlyList<Intent> contenders, List<Intent> winners);
    }
}
