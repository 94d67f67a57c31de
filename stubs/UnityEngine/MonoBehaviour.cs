/*
 * Stand-in for the Unity engine: UnityEngine.MonoBehaviour — a script. Its messages (Awake, OnEnable,
 * Start, Update, ...) are found by reflection on its type and called by the engine's frame step in
 * [DefaultExecutionOrder] order; it runs coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
namespace UnityEngine
{
    /// <summary>A script attached to a GameObject.</summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Every script attached to a GameObject and not yet destroyed, in order of adding.</summary>
        internal static readonly List<MonoBehaviour> All = new List<MonoBehaviour>();

        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> Orders = new Dictionary<Type, int>();

        /// <summary>Whether Awake has run; Start has run.</summary>
        [NonSerialized] internal bool awoken, started;

        /// <summary>Starts a coroutine on this script: it runs now up to its first yield.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (destroyed || !gameObject.activeInHierarchy)
            {
                Console.Error.WriteLine($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            co.Advance();
            return co;
        }

        /// <summary>The script's place in each phase of the frame, from its type's [DefaultExecutionOrder].</summary>
        internal int Order
        {
            get
            {
                var type = GetType();
                if (!Orders.TryGetValue(type, out var order))
                    Orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
                return order;
            }
        }

        /// <summary>True when the script should get frame messages: alive, enabled and on an active object.</summary>
        internal bool Running => !destroyed && enabled && gameObject.activeInHierarchy;

        /// <summary>Runs Awake the first time, then OnEnable if enabled; the object has just become active.</summary>
        internal void Wake()
        {
            if (destroyed) return;
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (Running) Send("OnEnable");
        }

        /// <summary>Runs OnDisable if enabled and stops the script's coroutines; the object is going inactive.</summary>
        internal void Sleep()
        {
            if (awoken && enabled) Send("OnDisable");
            Coroutine.StopAll(this);
        }

        /// <summary>Runs OnDestroy if Awake ran, and takes the script off the engine's lists.</summary>
        internal void Bury()
        {
            Coroutine.StopAll(this);
            All.Remove(this);
            if (awoken) Send("OnDestroy");
        }

        /// <summary>Calls the named message if the script's type (or a base) declares it without parameters; an IEnumerator Start runs as a coroutine.</summary>
        internal void Send(string message)
        {
            var type = GetType();
            if (!Messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method is null && t is not null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[(type, message)] = method;
            }
            if (method is null) return;
            object result;
            try
            {
                result = method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (result is IEnumerator routine && message == "Start") StartCoroutine(routine);
        }

        /// <summary>The scripts that get a phase's message now, in execution order (then order of adding).</summary>
        internal static List<MonoBehaviour> Ordered() => All.Where(mb => mb.Running).OrderBy(mb => mb.Order).ToList();
    }
}
