/*
 * Defines floor paint in two colours and their type records. Brushes obtain the right subclass
 * through Create. Once placed, paint destroys itself when a water spray targets it. The info
 * records mark paint as a non-occupying medium that water of either depth also destroys. Red and
 * blue share all rules through PaintObject and PaintInfo, differing only in colour, type id and
 * created class.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.PaintBrush;
using BrivoRo.Animo.Objects.WaterGun;

namespace BrivoRo.Animo.Objects.Paint
{
    /// <summary>
    /// Paint of one colour covering a cell's floor, put there by a brush of that colour. It
    /// shares the cell with anything; water washes it away.
    /// </summary>
    public abstract class PaintObject : GridObject
    {
        public abstract PaintColor Color { get; }

        /// <summary>
        /// Any colour other than Red yields blue paint, so a new PaintColor member needs its own
        /// case here.
        /// </summary>
        public static PaintObject Create(PaintColor color) => color == PaintColor.Red ? new RedPaintObject() : new BluePaintObject();

        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner)
        {
            // Only a water spray removes paint; other origins return false and the paint stays.
            if (intent.OriginIntent is not SprayWaterIntent) return false;
            DestroyImmediate();
            return true;
        }
    }

    public class RedPaintObject : PaintObject
    {
        public override PaintColor Color => PaintColor.Red;
    }

    public class BluePaintObject : PaintObject
    {
        public override PaintColor Color => PaintColor.Blue;
    }

    public abstract record PaintInfo : ObjectInfo
    {
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Mediums;
        /// <summary>
        /// Not an occupier, so paint shares its cell with whatever else stands there.
        /// </summary>
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => true;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => false;
    }

    public record RedPaintInfo : PaintInfo
    {
        public override TypeIds TypeId => TypeIds.RedPaint;
        public override Type Type => typeof(RedPaintObject);
        public override GridObject CreateObject() => new RedPaintObject();
    }

    public record BluePaintInfo : PaintInfo
    {
        public override TypeIds TypeId => TypeIds.BluePaint;
        public override Type Type => typeof(BluePaintObject);
        public override GridObject CreateObject() => new BluePaintObject();
    }
}
