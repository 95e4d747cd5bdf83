// Stand-in for the Unity engine's player loop (EngineHost is the stand-in's own entry, not a Unity type); not the real thing.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs the frame loop: <see cref="RunFrame"/> does pending Start, Update, coroutines, Invoke timers,
    /// queued await continuations, LateUpdate and then the destroys of the frame.
    /// </summary>
    public static class EngineHost
    {
        private const float FixedStep = 0.02f;
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour Target, string Method, float Due)> _invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<(Object Target, float Due)> _destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly FrameSynchronizationContext _context = new FrameSynchronizationContext();
        private static float _fixedTime;

        /// <summary>Set once the game has called Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        internal static Thread MainThread { get; private set; } = Thread.CurrentThread;

        /// <summary>Runs one frame that lasts <paramref name="deltaTime"/> seconds (scaled by Time.timeScale).</summary>
        public static void RunFrame(float deltaTime)
        {
            InstallContext();
            Time.Advance(deltaTime);
            InputSystem.InputControl.ApplyHeldChanges();
            InputSystem.InputAction.UpdateHolds();
            // No cap on fixed steps per frame here, so a long frame runs every accumulated step,
            // unlike Unity, which limits the time per frame by Time.maximumDeltaTime.
            for (_fixedTime += Time.deltaTime; _fixedTime >= FixedStep; _fixedTime -= FixedStep)
            {
                ForEachBehaviour("FixedUpdate", b => b._started);
            }
            // Start runs after this frame's FixedUpdate calls, which skip behaviours that have not
            // started, so a new behaviour gets its first FixedUpdate a frame later; in Unity,
            // Start comes before FixedUpdate in the same frame.
            foreach (var b in _behaviours.ToArray())
            {
                if (b && !b._started && b.isActiveAndEnabled)
                {
                    b._started = true;
                    Send(b, "Start");
                }
            }
            ForEachBehaviour("Update", b => b._started);
            RunCoroutines();
            foreach (var inv in _invokes.Where(i => i.Due <= Time.time).ToArray())
            {
                _invokes.Remove(inv);
                if (inv.Target)
                {
                    Send(inv.Target, inv.Method);
                }
            }
            _context.RunQueued();
            ForEachBehaviour("LateUpdate", b => b._started);
            RunDestroys();
            SceneManager.ApplyPending();
        }

        /// <summary>Destroys every live object, delivers the held device changes and clears time, scene, timers and queued continuations.</summary>
        public static void Reset()
        {
            InstallContext();
            foreach (var go in _objects.Where(o => o.transform.parent == null).ToArray())
            {
                Object.DestroyImmediate(go);
            }
            InputSystem.InputControl.ApplyHeldChanges();
            _objects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _destroys.Clear();
            _context.Clear();
            _fixedTime = 0f;
            QuitRequested = false;
            Time.Reset();
            SceneManager.Reset();
            Resources.ClearCache();
            FMODUnity.RuntimeManager.Reset();
        }

        private static void InstallContext()
        {
            MainThread = Thread.CurrentThread;
            if (SynchronizationContext.Current != _context)
            {
                SynchronizationContext.SetSynchronizationContext(_context);
            }
        }

        internal static void Register(GameObject go) => _objects.Add(go);
        internal static IEnumerable<GameObject> LiveGameObjects() => _objects.Where(o => o).ToArray();

        internal static void ForEachBehaviour(string message, Func<MonoBehaviour, bool> filter)
        {
            foreach (var b in _behaviours.ToArray())
            {
                if (b && b.isActiveAndEnabled && filter(b))
                {
                    Send(b, message);
                }
            }
        }

        /// <summary>Calls a parameterless message method (any visibility) if the object's class declares one.</summary>
        internal static void Send(Object target, string message)
        {
            var type = target.GetType();
            if (!_messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                _messages[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            InstallContextIfMain();
            try
            {
                if (method.Invoke(target, null) is IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static void InstallContextIfMain()
        {
            if (Thread.CurrentThread == MainThread && SynchronizationContext.Current != _context)
            {
                SynchronizationContext.SetSynchronizationContext(_context);
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
        {
            if (!go.IsLive || go.activeInHierarchy == wasActive)
            {
                return;
            }
            if (wasActive)
            {
                Deactivate(go);
            }
            else
            {
                Activate(go);
            }
        }

        /// <summary>Awake (once) and OnEnable on the components of an object that became active, then on its children.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (var c in go.ComponentList.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                Activate(c);
            }
            foreach (var child in go.transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf && go.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void Activate(Component c)
        {
            if (c is not Behaviour b || !b)
            {
                return;
            }
            if (!b._awoken)
            {
                b._awoken = true;
                if (b is MonoBehaviour mb)
                {
                    _behaviours.Add(mb);
                    Send(mb, "Awake");
                }
            }
            if (b && b.enabled && !b._onEnableCalled && b.gameObject.activeInHierarchy)
            {
                b._onEnableCalled = true;
                Send(b, "OnEnable");
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (var c in go.ComponentList.ToArray())
            {
                Disable(c, true);
            }
            foreach (var child in go.transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        private static void Disable(Component c, bool stopCoroutines)
        {
            if (c is Behaviour b && b._onEnableCalled)
            {
                b._onEnableCalled = false;
                Send(b, "OnDisable");
            }
            if (stopCoroutines && c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || !b.gameObject.IsLive || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.enabled)
            {
                Activate(b);
            }
            else
            {
                Disable(b, false);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is GameObject || obj is Component)
            {
                _destroys.Add((obj, Time.time + delay));
            }
            else
            {
                // Other objects are marked destroyed at once and the delay is ignored; Unity
                // defers the destruction of every object until after the current Update loop.
                obj._destroyed = true;
            }
        }

        private static void RunDestroys()
        {
            var due = _destroys.Where(d => d.Due <= Time.time).ToArray();
            _destroys.RemoveAll(d => d.Due <= Time.time);
            foreach (var d in due)
            {
                Object.DestroyImmediate(d.Target);
            }
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.IsLive && go.activeInHierarchy)
            {
                Deactivate(go);
            }
            go.transform.parent?.Children.Remove(go.transform);
            DestroyTree(go);
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.Children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            foreach (var c in go.ComponentList.ToArray())
            {
                Forget(c);
            }
            go._destroyed = true;
            _objects.Remove(go);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Transform)
            {
                Debug.LogError("Can't destroy Transform component; destroy the GameObject instead.");
                return;
            }
            Disable(c, true);
            Forget(c);
            c.gameObject.DetachComponent(c);
        }

        private static void Forget(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb._awoken && !mb._destroyed)
                {
                    Send(mb, "OnDestroy");
                }
                _behaviours.Remove(mb);
                StopCoroutines(mb);
                _invokes.RemoveAll(i => i.Target == (object)mb);
            }
            c._destroyed = true;
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay) => _invokes.Add((target, method, Time.time + delay));

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { Routine = routine, Owner = owner };
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null)
            {
                co.Done = true;
                _coroutines.Remove(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in _coroutines.Where(c => c.Owner == (object)owner).ToArray())
            {
                StopCoroutine(co);
            }
        }

        private static void RunCoroutines()
        {
            foreach (var co in _coroutines.ToArray())
            {
                if (!co.Done && co.Owner && Ready(co))
                {
                    Step(co);
                }
            }
        }

        private static bool Ready(Coroutine co) => co.Waiting switch
        {
            WaitForSeconds => Time.time >= co.WaitUntil && Time.frameCount > co.YieldFrame,
            Coroutine inner => inner.Done,
            _ => Time.frameCount > co.YieldFrame,
        };

        private static void Step(Coroutine co)
        {
            try
            {
                if (!co.Routine.MoveNext())
                {
                    StopCoroutine(co);
                    return;
                }
            }
            catch (Exception e)
            {
                StopCoroutine(co);
                Debug.LogException(e);
                return;
            }
            co.YieldFrame = Time.frameCount;
            co.Waiting = co.Routine.Current switch
            {
                IEnumerator nested => StartCoroutine(co.Owner, nested),
                var other => other,
            };
            if (co.Waiting is WaitForSeconds w)
            {
                co.WaitUntil = Time.time + w.Seconds;
            }
        }

        /// <summary>Runs posted continuations on the frame loop, as the engine's own context does.</summary>
        private sealed class FrameSynchronizationContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == MainThread)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Post(_ =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            internal void RunQueued()
            {
                for (var n = _queue.Count; n > 0 && _queue.TryDequeue(out var item); n--)
                {
                    try
                    {
                        item.Callback(item.State);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            internal void Clear() => _queue.Clear();
        }
    }
}
