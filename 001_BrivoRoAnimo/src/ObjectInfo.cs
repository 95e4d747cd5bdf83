/*
 * Describes one kind of grid object: concrete records supply the abstract facts, and some defaults
 * are derived from the runtime Type. Other kinds are looked up through ObjectRegistry.GetInfo to
 * decide whether two kinds may share a cell. The same lookups expand what a kind creates or turns
 * into. GetAccessSet builds the transitive set of kinds reachable this way.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo
{
    public abstract record ObjectInfo
    {
        public abstract TypeIds TypeId { get; }
        public abstract Type Type { get; }

        public virtual string LabelName => TypeId.ToString();
        public abstract TypeIds[] CreatesObjects { get; }
        public abstract TypeIds[] TransformsInto { get; }

        public abstract ObjectGroup ObjectGroup { get; }

        /// <summary>
        /// True when Type is Actor or a subclass of it; IsGrabbable follows the same rule with
        /// HoldableObject.
        /// </summary>
        public virtual bool CanStepOnObjects => typeof(Actor).IsAssignableFrom(Type);
        public virtual bool IsGrabbable => typeof(HoldableObject).IsAssignableFrom(Type);
        public virtual bool IsPerceivable => true;
        public abstract bool IsOccupier { get; }

        public abstract bool IsUsableOnGrid { get; }
        public abstract bool IsDestructible { get; }
        public abstract int MaximumBurnAmount { get; }

        public abstract bool IsDestroyedInDeepWater { get; }
        public abstract bool IsDestroyedInShallowWater { get; }

        public abstract float UsePriority { get; }


        public abstract bool CanReceiveEffect(Effects effect);

        /// <summary>
        /// Determines if an object can overlap with this object
        /// </summary>
        public virtual bool CanOverlap(TypeIds b)
        {
            var typeIdsA = TypeId;
            // Two objects of the same kind never overlap, even mediums, because this check runs
            // before the mediums rule.
            if (typeIdsA == b)
            {
                return false;
            }

            var objectInfoA = this;
            var objectInfoB = ObjectRegistry.GetInfo(b);

            // A medium on either side overlaps with any other kind.
            if (objectInfoA.ObjectGroup == ObjectGroup.Mediums ||
                objectInfoB.ObjectGroup == ObjectGroup.Mediums)
            {
                return true;
            }

            // The test runs in both directions, so the result does not depend on argument order:
            // an actor kind and a non-occupier overlap whichever one is passed as b.
            if (objectInfoA.CanStepOnObjects && !objectInfoB.IsOccupier)
            {
                return true;
            }
            else if (objectInfoB.CanStepOnObjects && !objectInfoA.IsOccupier)
            {
                return true;
            }

            return false;
        }



        public abstract GridObject CreateObject();


        public bool DoesTransformInto(TypeIds typeIds)
        {
            // A null array counts as empty. DoesCreate does the same.
            if (TransformsInto is null)
            {
                return false;
            }

            return Array.IndexOf(TransformsInto, typeIds) >= 0;
        }

        public bool DoesCreate(TypeIds typeIds)
        {
            if (CreatesObjects is null)
            {
                return false;
            }

            return Array.IndexOf(CreatesObjects, typeIds) >= 0;
        }

        /// <summary>
        /// Gets a HashSet of all TypeIds that this object can access
        /// Includes itself, the objects it creates and the objects created by those objects, and so forth
        /// </summary>
        public void GetAccessSet(HashSet<TypeIds> set)
        {
            // The list goes back to the pool when the method returns. RemoveAt(0) makes it a FIFO
            // queue, so the walk is breadth-first.
            using var _ = PooledList<TypeIds>.Acquire(out var frontier);
            frontier.Add(TypeId);
            set.Add(TypeId);

            while (frontier.Count > 0)
            {
                var next = frontier[0];
                frontier.RemoveAt(0);

                var nextCreates = ObjectRegistry.GetInfo(next).CreatesObjects;
                if (nextCreates != null)
                {
                    // set.Add returns false for an id already seen, so cycles end. Ids the caller
                    // put in set beforehand are also never expanded.
                    foreach (var id in nextCreates)
                        if (set.Add(id))
                            frontier.Add(id);
                }

                // Transformations are followed as well as creations.
                var nextTransforms = ObjectRegistry.GetInfo(next).TransformsInto;
                if (nextTransforms != null)
                {
                    foreach (var id in nextTransforms)
                        if (set.Add(id))
                            frontier.Add(id);
                }
            }
        }

        /// <summary>
        /// The default of null registers no resolvers.
        /// </summary>
        public virtual List<(float weight, IntentConflictResolver resolver)>? RegisterConflictResolvers() => null;
    }
}
