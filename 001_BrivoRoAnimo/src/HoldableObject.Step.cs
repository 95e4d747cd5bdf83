using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo
{
    public abstract partial class HoldableObject
    {
        /// <summary>
        /// The intent with which the holder puts this object down in a cell; kinds that go into
        /// the ground return a PlantIntent.
        /// </summary>
        public virtual DropIntent CreateDropIntent(Actor user, Vec2Int cell) => new DropIntent(user, this, cell);
    }
}
