using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Intents
{
    /// <summary>
    /// Something an object means to do during one step. Its Source is the object that issues it
    /// (the walker, the used item, the crystal being collected, the object that was hit); its
    /// Causer is the actor whose action led to it, passed down from the OriginIntent when the
    /// intent is a reaction to another. The SimulationRunner resolves conflicts between intents,
    /// executes them and reports each executed one to its observers.
    /// </summary>
    public abstract class Intent
    {
        /// <summary>
        /// Pending until resolved; Fail when it lost a conflict or could not start (nothing
        /// happened); Success when it ran without taking effect (a miss, a blocked walk);
        /// Completed when it ran and took effect.
        /// </summary>
        public enum States
        {
            Pending,
            Fail,
            Success,
            Completed,
        }

        protected Intent(GridObject source, Intent originIntent = null, Actor causer = null)
        {
            Source = source;
            OriginIntent = originIntent;
            Causer = causer ?? originIntent?.Causer ?? source as Actor;
            Grid = source?.Grid ?? originIntent?.Grid ?? causer?.Grid;
        }

        public GridObject Source { get; }

        /// <summary>
        /// The intent this one reacts to, for example the hit that an OnTargetedIntent answers.
        /// </summary>
        public Intent OriginIntent { get; }

        /// <summary>
        /// The actor whose action led to this intent; null for what objects do on their own.
        /// </summary>
        public Actor Causer { get; }

        public CharacterObject CausingCharacter => Causer as CharacterObject;

        public VoxelGrid Grid { get; }

        public States IntentState { get; private set; } = States.Pending;

        public bool DidSucceed => IntentState == States.Completed;

        public bool WasExecuted => IntentState is States.Success or States.Completed;

        /// <summary>
        /// The cell this intent puts its Source into, when it moves or places it; intents that
        /// claim one cell in the same step and cannot share it are resolved against each other.
        /// </summary>
        public virtual Vec2Int? ClaimedCell => null;

        /// <summary>
        /// The object this intent takes (grabs, collects); two intents that claim one object are
        /// resolved against each other.
        /// </summary>
        public virtual GridObject ClaimedObject => null;

        /// <summary>
        /// The kind that will stand in ClaimedCell; by default the Source's.
        /// </summary>
        public virtual GridObject ClaimingObject => Source;

        /// <summary>
        /// Does what the intent means; returns true when it took effect. Reactions to it are
        /// issued through the runner.
        /// </summary>
        protected abstract bool Execute(SimulationRunner runner);

        /// <summary>
        /// Called when the intent lost a conflict and will not run.
        /// </summary>
        protected virtual void OnFailed() { }

        internal void Run(SimulationRunner runner)
        {
            if (IntentState != States.Pending) return;
            if (Source == null || Source.WasDestroyedOrTransformed && !RunsOnDestroyedSource)
            {
                Fail();
                return;
            }
            IntentState = States.Success;
            if (Execute(runner)) IntentState = States.Completed;
        }

        /// <summary>
        /// Reactions to a destruction (OnDestroyedIntent) still run for their destroyed Source.
        /// </summary>
        protected virtual bool RunsOnDestroyedSource => false;

        internal void Fail()
        {
            if (IntentState != States.Pending) return;
            IntentState = States.Fail;
            OnFailed();
        }

        public override string ToString() => $"{GetType().Name} ({IntentState}) of {Source?.GetType().Name}";
    }
}
