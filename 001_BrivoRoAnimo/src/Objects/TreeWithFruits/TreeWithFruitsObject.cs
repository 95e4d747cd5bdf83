/*
 * Handles the fruit-bearing tree. A spray of fire goes to FireObject.CatchFire. A hit or a
 * projectile looks for a free adjacent cell, turns the tree back into a plain TreeObject and drops
 * a TreeFruitObject in that cell. TreeWithFruitsInfo declares both outcomes, with TreeFruit as the
 * object it creates and Tree as its transform.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.Flamethrower;
using BrivoRo.Animo.Objects.Tree;
using BrivoRo.Animo.Objects.TreeFruit;
using BrivoRo.Animo.Objects.WaterGun;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.TreeWithFruits
{
    /// <summary>
    /// A tree bearing fruits. When something strikes it (a slash, a smack, a thrown or kicked
    /// object), a fruit falls into a free neighbouring cell and it is a plain tree again.
    /// </summary>
    public class TreeWithFruitsObject : GridObject
    {
        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner)
        {
            if (intent.OriginIntent is SprayFireIntent) return FireObject.CatchFire(this, intent);
            // Water is turned away before the hit test, so watering never drops a fruit; any
            // intent that is neither a hit nor a projectile is refused as well.
            if (intent.OriginIntent is SprayWaterIntent or not (HitIntent or ProjectileIntent)) return false;
            using var _ = PooledList<Vec2Int>.Acquire(out var cells);
            // With no free cell at distance 1, the tree keeps its fruit and nothing changes.
            if (GridUtils.GetAdjacentPositionsForObject(Grid, Position, 1, TypeIds.TreeFruit, cells) == 0)
                return false;
            // Grid is kept in a local before TransformImmediate replaces this object, so the fruit
            // goes onto the same grid.
            var grid = Grid;
            if (!TransformImmediate(new TreeObject { VariantId = VariantId })) return false;
            // The first candidate cell is used; if placing the fruit fails, the tree has already
            // become a plain tree.
            return grid.PlaceOnImmediate(new TreeFruitObject(), cells[0]);
        }
    }

    public record TreeWithFruitsInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.TreeWithFruits;
        public override Type Type => typeof(TreeWithFruitsObject);
        public override TypeIds[] CreatesObjects => new[] { TypeIds.TreeFruit };
        public override TypeIds[] TransformsInto => new[] { TypeIds.Tree };
        public override ObjectGroup ObjectGroup => ObjectGroup.Obstacles;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 6;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => effect == Effects.Fire;
        public override GridObject CreateObject() => new TreeWithFruitsObject();
    }
}
