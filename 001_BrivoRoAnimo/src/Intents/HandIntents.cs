using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Intents
{
    /// <summary>
    /// An actor picks up an object (Success), swapping it for what it held, which goes where the
    /// picked one lay (Replaced). With no target it grabs at nothing (NothingToGrab); Failed when
    /// the object was gone or taken by another.
    /// </summary>
    public class GrabIntent : Intent
    {
        public enum Results
        {
            None,
            Success,
            Replaced,
            NothingToGrab,
            Failed,
        }

        public GrabIntent(Actor grabber, HoldableObject target) : base(grabber) => Target = target;

        public HoldableObject Target { get; }
        public Results Result { get; private set; }

        public override GridObject ClaimedObject => Target;

        protected override void OnFailed() => Result = Results.Failed;

        protected override bool Execute(SimulationRunner runner)
        {
            var grabber = (Actor)Source;
            if (Target == null)
            {
                Result = Results.NothingToGrab;
                return false;
            }
            if (!Target.IsOnGrid || Target.Grid != grabber.Grid || Target.IsBeingHeld)
            {
                Result = Results.Failed;
                return false;
            }

            var grid = grabber.Grid;
            var place = Target.Transform;
            var old = grabber.ReleaseHeldObjectImmediate();
            grabber.TryHoldImmediate(Target);
            if (old == null)
            {
                Result = Results.Success;
                return true;
            }
            if (grid.PlaceOnImmediate(old, place) || grid.PlaceOnImmediate(old, grabber.Transform))
            {
                Result = Results.Replaced;
                return true;
            }

            grabber.ReleaseHeldObjectImmediate();
            grid.PlaceOnImmediate(Target, place);
            grabber.TryHoldImmediate(old);
            Result = Results.Failed;
            return false;
        }
    }

    /// <summary>
    /// An actor puts the held object (the Source) down in a cell where it fits.
    /// </summary>
    public class DropIntent : Intent
    {
        public DropIntent(Actor user, HoldableObject item, Vec2Int cell) : base(item, null, user)
        {
            User = user;
            Cell = cell;
        }

        public Actor User { get; }
        public Vec2Int Cell { get; }

        public override Vec2Int? ClaimedCell => Cell;

        protected override bool Execute(SimulationRunner runner)
        {
            var item = (HoldableObject)Source;
            if (item.Holder != User || !User.IsOnGrid) return false;
            var grid = User.Grid;
            if (!grid.CanPlace(item, Cell)) return false;
            User.ReleaseHeldObjectImmediate();
            return grid.PlaceOnImmediate(item, new GridTransform(grid.GetSurfacePosition(Cell), User.Direction));
        }
    }

    /// <summary>
    /// An actor puts a held seed or fruit (the Source) into the ground of a cell, where it turns
    /// into PlantType. Where nothing can grow (not Ground or Grass, or the plant does not fit)
    /// the item is only dropped, and the intent does not succeed.
    /// </summary>
    public class PlantIntent : DropIntent
    {
        public PlantIntent(Actor user, HoldableObject item, Vec2Int cell, TypeIds plantType) : base(user, item, cell) => PlantType = plantType;

        public TypeIds PlantType { get; }

        protected override bool Execute(SimulationRunner runner)
        {
            var grid = User.Grid;
            if (!base.Execute(runner)) return false;
            var material = grid.GetGroundMaterialAt(Cell);
            if (material is not (GroundMaterials.Ground or GroundMaterials.Grass)) return false;
            if (!CanGrowBeside(grid)) return false;
            var plant = ObjectRegistry.GetInfo(PlantType).CreateObject();
            return Source.TransformImmediate(plant);
        }

        private bool CanGrowBeside(VoxelGrid grid)
        {
            var info = ObjectRegistry.GetInfo(PlantType);
            foreach (var other in grid.GetObjectsAt(Cell))
                if (other != Source && !info.CanOverlap(other.TypeId))
                    return false;
            return true;
        }
    }

    /// <summary>
    /// An actor presses an object (the Source: a machine, a kiosk); the object answers in
    /// GridObject.OnTapped.
    /// </summary>
    public class TapIntent : Intent
    {
        public TapIntent(Actor user, GridObject tapped) : base(tapped, null, user) => User = user;

        public Actor User { get; }

        public override GridObject ClaimedObject => Source;

        protected override bool Execute(SimulationRunner runner) => Source.OnTapped(this, runner);
    }

    /// <summary>
    /// An actor tried to use something with nothing to use.
    /// </summary>
    public class OnUseNothingIntent : Intent
    {
        public OnUseNothingIntent(Actor user) : base(user) { }

        protected override bool Execute(SimulationRunner runner) => false;
    }

    /// <summary>
    /// An actor with free hands catches an object flying at it (OriginIntent).
    /// </summary>
    public class OnCatchIntent : Intent
    {
        public OnCatchIntent(Actor catcher, HoldableObject caughtObject, Intent originIntent) : base(catcher, originIntent) =>
            CaughtObject = caughtObject;

        public HoldableObject CaughtObject { get; }

        protected override bool Execute(SimulationRunner runner)
        {
            var catcher = (Actor)Source;
            if (catcher.HeldObject != null || CaughtObject == null || CaughtObject.WasDestroyedOrTransformed) return false;
            CaughtObject.Holder?.ReleaseHeldObjectImmediate();
            return catcher.TryHoldImmediate(CaughtObject);
        }
    }

    /// <summary>
    /// An actor with free hands makes a new object of a kind in its hands (a snowpal rolling a
    /// snowball).
    /// </summary>
    public class CreateHeldObjectIntent : Intent
    {
        public CreateHeldObjectIntent(Actor actor, TypeIds createdType) : base(actor) => CreatedType = createdType;

        public TypeIds CreatedType { get; }
        public HoldableObject CreatedObject { get; private set; }

        protected override bool Execute(SimulationRunner runner)
        {
            var actor = (Actor)Source;
            if (actor.HeldObject != null) return false;
            if (ObjectRegistry.GetInfo(CreatedType).CreateObject() is not HoldableObject created) return false;
            if (!actor.TryHoldImmediate(created)) return false;
            CreatedObject = created;
            return true;
        }
    }
}
