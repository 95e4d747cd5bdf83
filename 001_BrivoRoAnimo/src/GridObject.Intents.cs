using System;
using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo
{
    /// <summary>
    /// What an object did and underwent in the last step it took part in, and the hooks through
    /// which a kind acts during a step. Object kinds override the virtual members.
    /// </summary>
    public abstract partial class GridObject
    {
        private readonly List<Intent> _issuedIntents = new List<Intent>();
        private readonly List<Intent> _causedIntents = new List<Intent>();

        /// <summary>
        /// The intents this object is the Source of in its last step, in the order they were issued.
        /// </summary>
        public IReadOnlyList<Intent> IssuedIntents => _issuedIntents;

        /// <summary>
        /// The executed intents that this object's actions led to in its last step (an actor's).
        /// </summary>
        public IReadOnlyList<Intent> CausedIntents => _causedIntents;

        /// <summary>
        /// The use of this object (as the item used) in its last step, null when it was not used.
        /// </summary>
        public UseIntent UsedIntent { get; internal set; }

        public T FindIssuedIntent<T>(Func<T, bool> predicate = null) where T : Intent
        {
            foreach (var intent in _issuedIntents)
                if (intent is T t && (predicate == null || predicate(t)))
                    return t;
            return null;
        }

        /// <summary>
        /// The first executed intent of type T that this object caused on the given grid in the
        /// last step.
        /// </summary>
        public T FindCausedIntent<T>(VoxelGrid grid, Func<T, bool> predicate = null) where T : Intent
        {
            foreach (var intent in _causedIntents)
                if (intent is T t && intent.Grid == grid && (predicate == null || predicate(t)))
                    return t;
            return null;
        }

        /// <summary>
        /// Adds to the list every executed intent of type T that this object caused on the grid in
        /// the last step; only the ones that took effect when successfulOnly is set.
        /// </summary>
        public void FindCausedIntents<T>(VoxelGrid grid, bool successfulOnly, List<T> result) where T : Intent
        {
            foreach (var intent in _causedIntents)
                if (intent is T t && intent.Grid == grid && (!successfulOnly || intent.DidSucceed))
                    result.Add(t);
        }

        /// <summary>
        /// Issues what this object does on its own this step (through runner.Issue).
        /// </summary>
        protected internal virtual void IssueIntents(SimulationRunner runner) { }

        /// <summary>
        /// Runs for every object still on the grid once the step's intents have been executed.
        /// </summary>
        protected internal virtual void OnStepEnd(SimulationRunner runner) { }

        /// <summary>
        /// What a character facing this object does when it interacts with it (pets a dog, taps a
        /// machine); null when this kind offers nothing, and the character grabs or uses instead.
        /// </summary>
        public virtual Intent CreateInteractIntent(CharacterObject user) => null;

        /// <summary>
        /// The intent with which a character uses this object (held, or in front of it when the
        /// kind IsUsableOnGrid). Kinds that use a target return a HeldUseIntent.
        /// </summary>
        public virtual UseIntent CreateUseIntent(Actor user) => new UseIntent(user, this);

        /// <summary>
        /// What this kind does when used; returns true when the use took effect.
        /// </summary>
        protected internal virtual bool OnUsed(UseIntent intent, SimulationRunner runner) => false;

        /// <summary>
        /// True for kinds that a character keeps using over several steps (sprayers).
        /// </summary>
        public virtual bool IsUsedContinuously => false;

        /// <summary>
        /// Called when an intent aims at this object (a hit, a spray, a throw); the OnTargetedIntent
        /// is issued by this object. Returns true when the object was affected.
        /// </summary>
        protected internal virtual bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner) => false;

        /// <summary>
        /// What this kind does when an actor presses it (TapIntent); true when it took effect.
        /// </summary>
        protected internal virtual bool OnTapped(TapIntent intent, SimulationRunner runner) => false;

        /// <summary>
        /// Carries out a KindIntent whose Source is this object; true when it took effect.
        /// </summary>
        protected internal virtual bool ExecuteKindIntent(KindIntent intent, SimulationRunner runner) => false;

        /// <summary>
        /// Whether a walker that runs into this object pushes it (PushIntent) rather than stopping.
        /// </summary>
        public virtual bool IsPushable => false;

        /// <summary>
        /// Moves this object by a push; by default one cell on, where it fits and is not higher,
        /// falling over Air. Returns true when it moved.
        /// </summary>
        protected internal virtual bool OnPushed(PushIntent intent, SimulationRunner runner)
        {
            var grid = Grid;
            var target = intent.TargetCell;
            if (!IsOnGrid || !grid.IsFreeFor(this, target) || grid.GetFloorHeight(target) > Position.Y)
                return false;
            grid.MoveImmediate(this, target, Direction);
            return true;
        }

        /// <summary>
        /// Called when a walker (the walk is the intent) entered this object's cell.
        /// </summary>
        protected internal virtual void OnSteppedOn(GridObject walker, Intent intent, SimulationRunner runner) { }

        /// <summary>
        /// Called after this object was created during the step.
        /// </summary>
        protected internal virtual void OnCreated(OnCreatedIntent intent, SimulationRunner runner) { }

        /// <summary>
        /// Called after this object was destroyed during the step.
        /// </summary>
        protected internal virtual void OnDestroyed(OnDestroyedIntent intent, SimulationRunner runner) { }

        internal void ClearStepIntents()
        {
            _issuedIntents.Clear();
            _causedIntents.Clear();
            UsedIntent = null;
        }

        internal void AddIssuedIntent(Intent intent) => _issuedIntents.Add(intent);

        internal void AddCausedIntent(Intent intent) => _causedIntents.Add(intent);
    }
}
