// Part of the plain stand-in for the Unity engine: script components, their messages (found by reflection) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal bool awakened;
        internal bool live;
        internal bool started;
        internal bool destroying;

        /// <summary>
        /// Awake on the first activation in the hierarchy, then OnEnable/OnDisable whenever
        /// "active in hierarchy, enabled and not being destroyed" changes.
        /// </summary>
        internal override void Refresh()
        {
            if (destroyed)
            {
                return;
            }
            bool active = gameObject.activeInHierarchy && !gameObject.destroying;
            if (active && !awakened)
            {
                awakened = true;
                Send("Awake");
                active = gameObject.activeInHierarchy && !gameObject.destroying;
            }
            if (!active)
            {
                StopAllCoroutines();
            }
            bool shouldLive = active && enabled && !destroying;
            if (shouldLive != live)
            {
                live = shouldLive;
                Send(shouldLive ? "OnEnable" : "OnDisable");
            }
        }

        internal void Send(string message)
        {
            Type type = GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                        null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                // The method's return value is dropped, so a message written as an IEnumerator,
                // such as a coroutine Start, never runs its body in this stub, while Unity starts
                // it as a coroutine.
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Runs the routine at once up to its first yield; it then resumes after the Updates of later frames.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            PlayerLoop.coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.done = true;
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in PlayerLoop.coroutines)
            {
                if (c.owner == this && c.routine == routine)
                {
                    c.done = true;
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in PlayerLoop.coroutines)
            {
                if (c.owner == this)
                {
                    c.done = true;
                }
            }
        }
    }
}
