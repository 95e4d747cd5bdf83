using System;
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

    /// <summary>
    /// One contender, picked at random, goes ahead: two characters stepping into one cell do not
    /// both bump forever.
    /// </summary>
    public class RandomConflictResolver : IntentConflictResolver
    {
        public override bool Resolve(IReadOnlyList<Intent> contenders, List<Intent> winners)
        {
            winners.Add(contenders[Random.Shared.Next(contenders.Count)]);
            return true;
        }
    }

    /// <summary>
    /// A contender whose Source is of type T goes ahead of the others when it is the only one;
    /// otherwise it leaves the decision to the next resolver.
    /// </summary>
    public class PreferSourceConflictResolver<T> : IntentConflictResolver where T : GridObject
    {
        public override bool Resolve(IReadOnlyList<Intent> contenders, List<Intent> winners)
        {
            Intent preferred = null;
            foreach (var contender in contenders)
            {
                if (contender.Source is not T) continue;
                if (preferred != null) return false;
                preferred = contender;
            }
            if (preferred == null) return false;
            winners.Add(preferred);
            return true;
        }
    }
}
