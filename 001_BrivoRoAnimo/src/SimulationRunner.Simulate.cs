using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo
{
    /// <summary>
    /// One step: every object (characters from their NextAction) issues its intents; intents that
    /// claim one object, or one cell that their objects cannot share, are resolved by the
    /// conflict resolvers of the kinds involved; the winners run in the order they were issued
    /// (reactions such as hits run inside them); the objects created and destroyed meanwhile get
    /// their OnCreated/OnDestroyed intents; each object still on the grid ends its step; then the
    /// observers hear of every intent a character caused, and of the step's end.
    /// </summary>
    public partial class SimulationRunner
    {
        private static readonly Dictionary<TypeIds, List<(float weight, IntentConflictResolver resolver)>> s_resolvers =
            new Dictionary<TypeIds, List<(float weight, IntentConflictResolver resolver)>>();

        private readonly List<Intent> _pending = new List<Intent>();
        private readonly List<Intent> _stepIntents = new List<Intent>();
        private readonly List<(GridObject obj, Intent cause)> _created = new List<(GridObject, Intent)>();
        private readonly List<(GridObject obj, Intent cause)> _destroyed = new List<(GridObject, Intent)>();
        private readonly HashSet<Guid> _presentAtStart = new HashSet<Guid>();
        private Intent _current;

        public readonly List<ISimulationObserver> observers = new List<ISimulationObserver>();

        public int StepCount { get; private set; }

        /// <summary>
        /// True while the intents of a step run; intents issued then run at once.
        /// </summary>
        public bool IsExecuting { get; private set; }

        /// <summary>
        /// Every intent issued during the last step, in the order issued, failed ones included.
        /// </summary>
        public IReadOnlyList<Intent> StepIntents => _stepIntents;

        public void Simulate()
        {
            StepCount++;
            _stepIntents.Clear();
            _pending.Clear();
            _created.Clear();
            _destroyed.Clear();
            _presentAtStart.Clear();

            using var objects = Grid.Objects.GetPooledCopy();
            foreach (var obj in objects.List)
            {
                _presentAtStart.Add(obj.InstanceId);
                obj.ClearStepIntents();
                if (obj is Actor actor) actor.BeginStep();
            }

            using (var startObservers = observers.GetPooledCopy())
                foreach (var observer in startObservers.List)
                    observer.BeforeStep(this);

            foreach (var obj in objects.List)
                if (obj.Grid == Grid && !obj.WasDestroyedOrTransformed)
                    obj.IssueIntents(this);

            ResolveConflicts();

            IsExecuting = true;
            try
            {
                for (var i = 0; i < _pending.Count; i++)
                    Run(_pending[i]);
                RunCreationsAndDestructions();
            }
            finally
            {
                IsExecuting = false;
                _current = null;
            }

            using (var remaining = Grid.Objects.GetPooledCopy())
                foreach (var obj in remaining.List)
                    if (obj.Grid == Grid && !obj.WasDestroyedOrTransformed)
                        obj.OnStepEnd(this);

            foreach (var intent in _stepIntents)
                if (intent.WasExecuted)
                    intent.Causer?.AddCausedIntent(intent);

            using var stepObservers = observers.GetPooledCopy();
            foreach (var observer in stepObservers.List)
            {
                foreach (var intent in _stepIntents)
                    if (intent.WasExecuted && intent.CausingCharacter is { } character)
                        observer.OnIntentExecuted(character, intent);
            }
            foreach (var observer in stepObservers.List)
                observer.AfterStep(this);
        }

        /// <summary>
        /// Adds an intent to the step: while objects issue theirs it waits for conflict resolution;
        /// while the step executes (a reaction issued by a running intent) it runs at once, so its
        /// result can be read on return.
        /// </summary>
        public T Issue<T>(T intent) where T : Intent
        {
            intent.Source?.AddIssuedIntent(intent);
            _stepIntents.Add(intent);
            if (IsExecuting) Run(intent);
            else _pending.Add(intent);
            return intent;
        }

        private void Run(Intent intent)
        {
            var previous = _current;
            _current = intent;
            try
            {
                intent.Run(this);
            }
            finally
            {
                _current = previous;
            }
        }

        private void RunCreationsAndDestructions()
        {
            for (var i = 0; i < _created.Count || i < _destroyed.Count; i++)
            {
                if (i < _created.Count)
                {
                    var (obj, cause) = _created[i];
                    if (!obj.WasDestroyedOrTransformed) Issue(new OnCreatedIntent(obj, cause));
                }
                if (i < _destroyed.Count)
                {
                    var (obj, cause) = _destroyed[i];
                    Issue(new OnDestroyedIntent(obj, cause));
                }
            }
        }

        internal void OnObjectRegistered(GridObject obj)
        {
            if (!IsExecuting || _presentAtStart.Contains(obj.InstanceId)) return;
            _presentAtStart.Add(obj.InstanceId);
            _created.Add((obj, _current));
        }

        internal void OnObjectDestroyed(GridObject obj)
        {
            if (IsExecuting) _destroyed.Add((obj, _current));
        }

        private void ResolveConflicts()
        {
            using (PooledDict<GridObject, List<Intent>>.Acquire(out var byObject))
            {
                foreach (var intent in _pending)
                    if (intent.ClaimedObject is { } claimed)
                    {
                        if (!byObject.TryGetValue(claimed, out var list)) byObject[claimed] = list = new List<Intent>();
                        list.Add(intent);
                    }
                foreach (var list in byObject.Values)
                    if (list.Count > 1)
                        ResolveGroup(list);
            }

            using (PooledDict<Vec2Int, List<Intent>>.Acquire(out var byCell))
            {
                foreach (var intent in _pending)
                    if (intent.IntentState == Intent.States.Pending && intent.ClaimedCell is { } cell && intent.ClaimingObject != null)
                    {
                        if (!byCell.TryGetValue(cell, out var list)) byCell[cell] = list = new List<Intent>();
                        list.Add(intent);
                    }
                foreach (var list in byCell.Values)
                    if (list.Count > 1 && !CanShare(list))
                        ResolveGroup(list);
            }
        }

        private static bool CanShare(List<Intent> claims)
        {
            for (var i = 0; i < claims.Count; i++)
                for (var j = i + 1; j < claims.Count; j++)
                    if (!claims[i].ClaimingObject.Info.CanOverlap(claims[j].ClaimingObject.TypeId))
                        return false;
            return true;
        }

        /// <summary>
        /// The resolvers of every kind involved (what claims, issues, causes or is claimed) are tried
        /// from the heaviest weight down; the first that decides names the winners. When none
        /// decides, no contender wins.
        /// </summary>
        private static void ResolveGroup(List<Intent> contenders)
        {
            using var resolverLease = PooledList<(float weight, IntentConflictResolver resolver)>.Acquire(out var resolvers);
            using var kindLease = PooledSet<TypeIds>.Acquire(out var kinds);
            using var winnerLease = PooledList<Intent>.Acquire(out var winners);

            foreach (var contender in contenders)
            {
                AddResolvers(contender.ClaimingObject, kinds, resolvers);
                AddResolvers(contender.Source, kinds, resolvers);
                AddResolvers(contender.Causer, kinds, resolvers);
                AddResolvers(contender.ClaimedObject, kinds, resolvers);
            }
            resolvers.Sort((a, b) => b.weight.CompareTo(a.weight));

            foreach (var (_, resolver) in resolvers)
            {
                winners.Clear();
                if (resolver.Resolve(contenders, winners)) break;
                winners.Clear();
            }

            foreach (var contender in contenders)
                if (!winners.Contains(contender))
                    contender.Fail();
        }

        private static void AddResolvers(GridObject obj, HashSet<TypeIds> kinds, List<(float weight, IntentConflictResolver resolver)> resolvers)
        {
            if (obj != null && kinds.Add(obj.TypeId))
                resolvers.AddRange(GetResolvers(obj.Info));
        }

        private static List<(float weight, IntentConflictResolver resolver)> GetResolvers(ObjectInfo info)
        {
            lock (s_resolvers)
            {
                if (!s_resolvers.TryGetValue(info.TypeId, out var list))
                    s_resolvers[info.TypeId] = list = info.RegisterConflictResolvers() ?? new List<(float, IntentConflictResolver)>();
                return list;
            }
        }
    }
}
