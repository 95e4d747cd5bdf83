using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Bat;

namespace BrivoRo.Animo.Objects.Ball
{
    /// <summary>
    /// A ball that fills its cell and can be carried. Used by its holder it is thrown in an arc
    /// (ThrowBallIntent); a walker running into it kicks it rolling (KickBallIntent); a bat's
    /// smack sends it flying and an axe's slash rolls it away, in the striker's facing.
    /// </summary>
    public class BallObject : HoldableObject
    {
        public const int ThrowDistance = 3;
        public const int KickDistance = 3;
        public const int SmackDistance = 4;
        public const int SlashDistance = 2;

        public override bool IsPushable => true;

        protected internal override bool OnUsed(UseIntent intent, SimulationRunner runner) =>
            runner.Issue(new ThrowBallIntent(this, intent.User, intent.User.Transform.Forward, ThrowDistance, intent)).DidSucceed;

        protected internal override bool OnPushed(PushIntent intent, SimulationRunner runner) =>
            runner.Issue(new KickBallIntent(this, intent.Causer, intent.PushDirection, KickDistance, intent)).DidSucceed;

        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner) => intent.OriginIntent switch
        {
            SmackIntent smack => runner.Issue(new ArcLaunchIntent(this, smack.User, smack.User.Transform.Forward, SmackDistance, intent)).DidSucceed,
            SlashIntent slash => runner.Issue(new BallRollIntent(this, slash.User, slash.User.Transform.Forward, SlashDistance, intent)).DidSucceed,
            _ => false,
        };
    }

    public record BallInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Ball;
        public override Type Type => typeof(BallObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Items;

        /// <summary>
        /// A walker runs into the ball (and kicks it) rather than stepping onto it.
        /// </summary>
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 1;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new BallObject();
    }
}
