/*
 * Defines the bat item and its type record. Using the bat does nothing itself. It issues a
 * SmackIntent at the cell in front of the user, passing the use along, and the use counts as
 * successful only if that smack succeeds.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.Bat
{
    /// <summary>
    /// A held club: each use smacks the cell in front of the user (SmackIntent); a ball there is
    /// sent flying, a character flinches.
    /// </summary>
    public class BatObject : HoldableObject
    {
        protected internal override bool OnUsed(UseIntent intent, SimulationRunner runner) =>
            runner.Issue(new SmackIntent(this, intent.User, intent.User.Transform.FrontCell, intent)).DidSucceed;
    }

    public record BatInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Bat;
        public override Type Type => typeof(BatObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Items;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 2;
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 1;
        /// <summary>
        /// Fire is the only effect it accepts, with a burn amount of 2; neither shallow nor deep
        /// water destroys it.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect) => effect == Effects.Fire;
        public override GridObject CreateObject() => new BatObject();
    }
}
