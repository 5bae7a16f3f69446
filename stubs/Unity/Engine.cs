// Stand-in for Unity (the player loop, Time and coroutines): one Step advances time, calls
// Update on live behaviours and resumes coroutines; nothing else moves time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<MonoBehaviour> Behaviours = new();
        private static readonly List<Coroutine> Routines = new();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new();

        /// <summary>
        /// Advances time by dt, calls Start/Update on every live active behaviour, then resumes the
        /// coroutines that are due, and last the ones waiting for the end of the frame.
        /// </summary>
        public static void Step(float dt)
        {
            Time.deltaTime = dt;
            Time.timeAsDouble += dt;
            Time.frameCount++;
            foreach (var b in Behaviours.ToArray())
            {
                if (!b || !b.enabled || !b.gameObject.activeInHierarchy) continue;
                if (!b.m_started)
                {
                    b.m_started = true;
                    Invoke(b, "Start");
                }
                // Only Start and Update are sent each step; Unity also sends FixedUpdate and
                // LateUpdate, which never run here.
                Invoke(b, "Update");
            }
            // Trigger messages are sent after Update here, while Unity sends them in its physics
            // step, before Update.
            Physics.UpdateTriggers();
            Resume(endOfFrame: false);
            Resume(endOfFrame: true);
        }

        public static void Run(float seconds, float dt = 0.1f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += dt) Step(dt);
        }

        /// <summary>
        /// Destroys every scene object that was not kept with DontDestroyOnLoad, stops all
        /// coroutines and sets the clock back to zero.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in GameObject.s_live.ToArray())
                if (go && go.transform.parent == null && go.m_activeSelf && !go.m_keep) Object.Destroy(go);
            Routines.Clear();
            Time.timeAsDouble = 0;
            Time.deltaTime = 0;
            Time.frameCount = 0;
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour b) Behaviours.Add(b);
        }

        internal static void Unregister(Component c)
        {
            if (c is not MonoBehaviour b) return;
            Behaviours.Remove(b);
            StopCoroutines(b);
        }

        /// <summary>
        /// Calls a Unity message such as Awake, Update or OnTriggerEnter(Collider) when the
        /// component's class declares it.
        /// </summary>
        internal static void Invoke(Component c, string message, object argument = null)
        {
            var key = (c.GetType(), message);
            if (!Messages.TryGetValue(key, out var method))
            {
                var parameters = argument == null ? Type.EmptyTypes : new[] { typeof(Collider) };
                for (var t = c.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                                                  BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, parameters, null);
                Messages[key] = method;
            }
            try
            {
                method?.Invoke(c, argument == null ? null : new[] { argument });
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // An exception from a message reaches the caller and stops the rest of Step,
                // whereas Unity logs it and goes on with the other behaviours.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            Routines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            Routines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in Routines.Where(r => r.owner == (object)owner).ToArray()) StopCoroutine(co);
        }

        private static void Resume(bool endOfFrame)
        {
            foreach (var co in Routines.ToArray())
            {
                if (co.done) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy)
                {
                    StopCoroutine(co);
                    continue;
                }
                if ((co.wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (co.startFrame == Time.frameCount && !endOfFrame) continue;
                if (IsWaiting(co.wait)) continue;
                Advance(co);
            }
        }

        private static bool IsWaiting(object wait) => wait switch
        {
            WaitForSeconds w => Time.timeAsDouble < w.resumeTime,
            CustomYieldInstruction c => c.keepWaiting,
            Coroutine other => !other.done,
            _ => false
        };

        private static void Advance(Coroutine co)
        {
            co.startFrame = Time.frameCount;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                if (!top.MoveNext())
                {
                    co.stack.Pop();
                    continue;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (yielded is WaitForSeconds w) w.resumeTime = Time.timeAsDouble + w.seconds;
                co.wait = yielded;
                return;
            }
            co.done = true;
            Routines.Remove(co);
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is the only clock, and only Engine.Step moves it; Unity also has Time.time and an
        /// unscaled clock.
        /// </summary>
        public static double timeAsDouble { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new();
        internal object wait;
        internal bool done;
        internal int startFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal double resumeTime;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => !_predicate();
    }
}
