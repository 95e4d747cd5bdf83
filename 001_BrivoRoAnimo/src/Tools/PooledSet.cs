/*
 * Uses the same lease scheme as PooledDict but for HashSet, with one static stack per element type
 * T.
 */
using System;
using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// A hash set lent from a shared pool; disposing clears it and gives it back.
    /// </summary>
    public sealed class PooledSet<T> : IDisposable
    {
        private static readonly Stack<PooledSet<T>> Pool = new Stack<PooledSet<T>>();
        private bool _isLeased;

        public HashSet<T> Set { get; } = new HashSet<T>();

        private PooledSet() { }

        public static PooledSet<T> Acquire()
        {
            PooledSet<T> lease = null;
            lock (Pool)
            {
                if (Pool.Count > 0) lease = Pool.Pop();
            }
            // A fresh set is created when the stack is empty, and the pool never limits how many
            // exist.
            lease ??= new PooledSet<T>();
            lease._isLeased = true;
            return lease;
        }

        public static PooledSet<T> Acquire(out HashSet<T> set)
        {
            var lease = Acquire();
            set = lease.Set;
            return lease;
        }

        public void Dispose()
        {
            if (!_isLeased) return;
            _isLeased = false;
            // The set is cleared before it goes back, so the next Acquire hands out an empty set;
            // Clear keeps its grown capacity.
            Set.Clear();
            lock (Pool) Pool.Push(this);
        }
    }
}
