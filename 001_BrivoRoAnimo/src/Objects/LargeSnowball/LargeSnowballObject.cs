using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.SnowPal;

namespace BrivoRo.Animo.Objects.LargeSnowball
{
    /// <summary>
    /// A big ball of snow filling its cell, rolled one cell by a walker that pushes it. Pushed onto
    /// another large snowball it is stacked: it is used up and the other becomes a snowpal. Pushed
    /// into a snowpal it smashes on it (used up) and hurts it.
    /// </summary>
    public class LargeSnowballObject : GridObject
    {
        public override bool IsPushable => true;

        protected internal override bool OnPushed(PushIntent intent, SimulationRunner runner)
        {
            if (!IsOnGrid) return false;
            switch (Grid.GetObjectAt(intent.TargetCell, it => it is LargeSnowballObject or SnowPalObject))
            {
                case LargeSnowballObject bottom:
                    DestroyImmediate();
                    return bottom.TransformImmediate(new SnowPalObject { IsInert = true, WasCreatedBySnowballsThisTurn = true });
                case SnowPalObject snowPal:
                    DestroyImmediate();
                    runner.Issue(new OnTargetedIntent(snowPal, intent));
                    return true;
                default:
                    return base.OnPushed(intent, runner);
            }
        }
    }

    public record LargeSnowballInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.LargeSnowball;
        public override Type Type => typeof(LargeSnowballObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => new[] { TypeIds.SnowPal };
        public override ObjectGroup ObjectGroup => ObjectGroup.Obstacles;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new LargeSnowballObject();
    }
}
