using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.SnowPal;

namespace BrivoRo.Animo.Objects.SmallSnowball
{
    /// <summary>
    /// A snowball made at a heap or by a snowpal. Used by its holder it is thrown in an arc
    /// (ThrowSmallSnowballIntent); what it hits is aimed at (a character with free hands catches
    /// it, a snowpal is hurt), and unless caught it breaks where it comes down.
    /// </summary>
    public class SmallSnowballObject : HoldableObject
    {
        public const int ThrowDistance = 4;

        protected internal override bool OnUsed(UseIntent intent, SimulationRunner runner) =>
            runner.Issue(new ThrowSmallSnowballIntent(this, intent.User, intent.User.Transform.Forward, ThrowDistance, intent)).DidSucceed;

        protected internal override void OnStepEnd(SimulationRunner runner)
        {
            if (IsOnGrid && FindIssuedIntent<ProjectileIntent>(it => it.WasExecuted) != null)
                DestroyImmediate();
        }
    }

    public record SmallSnowballInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.SmallSnowball;
        public override Type Type => typeof(SmallSnowballObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Items;
        /// <summary>
        /// So that, thrown, it strikes the actors in its way instead of flying through them.
        /// </summary>
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => true;
        public override float UsePriority => 1;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new SmallSnowballObject();
    }
}
