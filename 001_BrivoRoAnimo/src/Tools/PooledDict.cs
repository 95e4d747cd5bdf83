/*
 * Lends reusable dictionaries from one static stack per key and value type pair. Acquire pops an
 * instance or creates one, and Dispose clears it and pushes it back.
 */
using System;
using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// A dictionary lent from a shared pool; disposing clears it and gives it back.
    /// </summary>
    public sealed class PooledDict<TKey, TValue> : IDisposable
    {
        private static readonly Stack<PooledDict<TKey, TValue>> Pool = new Stack<PooledDict<TKey, TValue>>();
        /// <summary>
        /// Makes a second Dispose a no-op, so one instance is never pushed onto the stack twice.
        /// </summary>
        private bool _isLeased;

        public Dictionary<TKey, TValue> Dict { get; } = new Dictionary<TKey, TValue>();

        private PooledDict() { }

        public static PooledDict<TKey, TValue> Acquire()
        {
            PooledDict<TKey, TValue> lease = null;
            lock (Pool)
            {
                // The lock guards only the stack, so leases can be taken and returned from several
                // threads.
                if (Pool.Count > 0) lease = Pool.Pop();
            }
            // The pool has no cap, and an empty stack simply means a new instance is created.
            lease ??= new PooledDict<TKey, TValue>();
            lease._isLeased = true;
            return lease;
        }

        public static PooledDict<TKey, TValue> Acquire(out Dictionary<TKey, TValue> dict)
        {
            var lease = Acquire();
            dict = lease.Dict;
            return lease;
        }

        public void Dispose()
        {
            if (!_isLeased) return;
            _isLeased = false;
            Dict.Clear();
            lock (Pool) Pool.Push(this);
        }
    }
}
