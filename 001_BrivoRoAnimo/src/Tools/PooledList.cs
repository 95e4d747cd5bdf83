using System;
using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// A list lent from a shared pool; disposing clears it and gives it back. The list must not be
    /// kept past the lease.
    /// </summary>
    public sealed class PooledList<T> : IDisposable
    {
        private static readonly Stack<PooledList<T>> Pool = new Stack<PooledList<T>>();
        private bool _isLeased;

        public List<T> List { get; } = new List<T>();

        private PooledList() { }

        public static PooledList<T> Acquire()
        {
            PooledList<T> lease = null;
            lock (Pool)
            {
                if (Pool.Count > 0) lease = Pool.Pop();
            }
            lease ??= new PooledList<T>();
            lease._isLeased = true;
            return lease;
        }

        public static PooledList<T> Acquire(out List<T> list)
        {
            var lease = Acquire();
            list = lease.List;
            return lease;
        }

        /// <summary>
        /// A second dispose of the same lease does nothing, so the list never enters the pool twice.
        /// </summary>
        public void Dispose()
        {
            if (!_isLeased) return;
            _isLeased = false;
            List.Clear();
            lock (Pool) Pool.Push(this);
        }
    }
}
