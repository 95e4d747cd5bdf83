using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.BlockMaker
{
    /// <summary>
    /// A block maker (the Source) used by an actor makes a block in a cell; the block maker's kind
    /// does it (ExecuteKindIntent), and the intent succeeds when a block was made.
    /// </summary>
    public class MakeBlockIntent : KindIntent
    {
        public MakeBlockIntent(GridObject blockMaker, Actor user, Vec2Int cell, Intent originIntent = null)
            : base(blockMaker, originIntent, user)
        {
            User = user;
            Cell = cell;
        }

        public Actor User { get; }
        public Vec2Int Cell { get; }
    }
}
