/*
 * Defines the red and blue paint brushes, their shared painting rule and their type records. On
 * use the brush checks the floor in front of its user and replaces paint of the other colour with
 * its own. It reports whether the new paint was placed. PaintObject.Create supplies the paint
 * object matching the brush's PaintColor.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Paint;

namespace BrivoRo.Animo.Objects.PaintBrush
{
    public enum PaintColor
    {
        Red,
        Blue,
    }

    /// <summary>
    /// A held brush that paints the floor in front of its user its colour, over paint of the other
    /// colour. It misses (the use runs without effect) off the grid, over water, or where the
    /// floor already has its colour.
    /// </summary>
    public abstract class PaintBrushObject : HoldableObject
    {
        public abstract PaintColor Color { get; }

        protected internal override bool OnUsed(UseIntent intent, SimulationRunner runner)
        {
            var grid = intent.User.Grid;
            var cell = intent.User.Transform.FrontCell;
            // An air floor has nothing to paint. Water is checked at the surface position of that
            // cell, so a flooded floor cannot be painted.
            if (grid == null || !intent.User.IsOnGrid || grid.GetGroundMaterialAt(cell) is GroundMaterials.Air ||
                grid.HasWaterAt(grid.GetSurfacePosition(cell)))
                return false;

            var existing = grid.GetObjectAt<PaintObject>(cell);
            // Checked before any removal, so painting a cell already in this colour leaves the
            // existing paint alone and reports a miss.
            if (existing?.Color == Color) return false;
            // Removed first so that only one paint lies in the cell; with no paint present,
            // nothing is destroyed.
            existing?.DestroyImmediate();
            // The result of placing the new paint is the result of the use.
            return grid.PlaceOnImmediate(PaintObject.Create(Color), cell);
        }
    }

    public class RedPaintBrushObject : PaintBrushObject
    {
        public override PaintColor Color => PaintColor.Red;
    }

    public class BluePaintBrushObject : PaintBrushObject
    {
        public override PaintColor Color => PaintColor.Blue;
    }

    public abstract record PaintBrushInfo : ObjectInfo
    {
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Items;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 1;
        public override bool CanReceiveEffect(Effects effect) => false;
    }

    public record RedPaintBrushInfo : PaintBrushInfo
    {
        public override TypeIds TypeId => TypeIds.RedPaintBrush;
        public override Type Type => typeof(RedPaintBrushObject);
        /// <summary>
        /// Each brush lists only the paint of its own colour as what it creates.
        /// </summary>
        public override TypeIds[] CreatesObjects => new[] { TypeIds.RedPaint };
        public override GridObject CreateObject() => new RedPaintBrushObject();
    }

    public record BluePaintBrushInfo : PaintBrushInfo
    {
        public override TypeIds TypeId => TypeIds.BluePaintBrush;
        public override Type Type => typeof(BluePaintBrushObject);
        public override TypeIds[] CreatesObjects => new[] { TypeIds.BluePaint };
        public override GridObject CreateObject() => new BluePaintBrushObject();
    }
}
