using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Fire;

namespace BrivoRo.Animo.Objects
{
    /// <summary>
    /// A seed or fruit: used or put down in front of its holder, it is planted (PlantIntent) and
    /// turns into a SproutType where the ground lets it grow.
    /// </summary>
    public abstract class PlantableObject : HoldableObject
    {
        public bool WasPlanted => TransformedInto != null;

        protected abstract TypeIds SproutType { get; }

        public override DropIntent CreateDropIntent(Actor user, Vec2Int cell) => new PlantIntent(user, this, cell, SproutType);

        protected internal override bool OnUsed(UseIntent intent, SimulationRunner runner) =>
            runner.Issue(CreateDropIntent(intent.User, intent.User.Transform.FrontCell)).DidSucceed;

        /// <summary>
        /// An axe's slash chops it; a spray of fire sets it alight.
        /// </summary>
        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner)
        {
            if (intent.OriginIntent is not SlashIntent) return FireObject.CatchFire(this, intent);
            DestroyImmediate();
            return true;
        }
    }
}
