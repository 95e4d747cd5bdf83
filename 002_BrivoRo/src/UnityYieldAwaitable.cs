using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

/// <summary>
/// Awaiting it gives the frame loop a turn: the method resumes on the loop's next pass. It throws
/// OperationCanceledException on resuming when its owner has been destroyed meanwhile, so a
/// waiting loop ends with the behaviour that runs it.
/// </summary>
public readonly struct UnityYieldAwaitable
{
    private readonly MonoBehaviour _owner;

    public UnityYieldAwaitable(MonoBehaviour owner) => _owner = owner;

    public Awaiter GetAwaiter() => new Awaiter(_owner);

    public readonly struct Awaiter : INotifyCompletion
    {
        private readonly MonoBehaviour _owner;

        public Awaiter(MonoBehaviour owner) => _owner = owner;

        public bool IsCompleted => false;

        public void OnCompleted(Action continuation)
            => (SynchronizationContext.Current ?? new SynchronizationContext()).Post(_ => continuation(), null);

        public void GetResult()
        {
            if (!_owner)
                throw new OperationCanceledException("The awaiting behaviour was destroyed.");
        }
    }
}
