// Part of the plain stand-in for the Unity engine: the frame loop a host drives (not part of Unity's API).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine.StandIn
{
    public enum LogLevel
    {
        Log,
        Error,
        Exception
    }

    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pendingDestroys = new List<Object>();

        /// <summary>
        /// The single-thread context whose posts (async continuations, Progress reports) run in each frame.
        /// </summary>
        public static MainThreadContext Context { get; } = new MainThreadContext();

        /// <summary>
        /// Time.time; the host may set it.
        /// </summary>
        public static float Clock
        {
            get => Time.time;
            set => Time.time = value;
        }

        public static int FrameCount => Time.frame;

        /// <summary>
        /// Set by Application.Quit.
        /// </summary>
        public static bool QuitRequested => Application.quitRequested;

        public static string PersistentDataPath
        {
            get => Application.persistentDataPath;
            set => Application.SetPersistentDataPath(value);
        }

        /// <summary>
        /// Every Debug message, after it is printed.
        /// </summary>
        public static event Action<LogLevel, string> LogReceived;

        internal static void RaiseLog(LogLevel level, string message) => LogReceived?.Invoke(level, message);

        /// <summary>
        /// Makes Context the calling thread's SynchronizationContext, and that thread the main thread.
        /// </summary>
        public static void Install()
        {
            Context.mainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        /// <summary>
        /// One frame: advance Time, run pending Starts, Updates, then coroutines, then the posts to Context,
        /// then the deferred Destroys.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            if (SynchronizationContext.Current != Context)
            {
                Install();
            }
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frame++;
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.live && !b.started)
                {
                    b.started = true;
                    b.Send("Start");
                }
            }
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.live && b.started)
                {
                    b.Send("Update");
                }
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.Ready)
                {
                    c.Advance();
                }
            }
            coroutines.RemoveAll(c => c.done);
            Context.Pump();
            FlushDestroys();
        }

        /// <summary>
        /// A prefab root: kept out of the scene (never active in hierarchy, so no messages), yet its clones
        /// keep its activeSelf. Parent children under it before adding their components.
        /// </summary>
        public static GameObject NewPrefab(string name)
        {
            return new GameObject(name) { isAsset = true };
        }

        /// <summary>
        /// Sends OnApplicationQuit to the scripts of active objects and saves PlayerPrefs.
        /// </summary>
        public static void Quit()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.gameObject.activeInHierarchy)
                {
                    b.Send("OnApplicationQuit");
                }
            }
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Destroys every object at once and restarts the clock, e.g. between tests.
        /// </summary>
        public static void Reset()
        {
            pendingDestroys.AddRange(GameObject.all);
            FlushDestroys();
            coroutines.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frame = 0;
            Application.quitRequested = false;
        }

        internal static void QueueDestroy(Object obj) => pendingDestroys.Add(obj);

        private static void FlushDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                Object[] batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    MarkDestroying(go);
                    go.RefreshTree();
                    SendDestroy(go);
                    go.transform.Attach(null);
                    break;
                case MonoBehaviour b:
                    b.destroying = true;
                    b.Refresh();
                    Remove(b);
                    break;
                case Component c:
                    if (c is Transform)
                    {
                        Debug.LogError("Destroying the transform component is not permitted.");
                        return;
                    }
                    Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        private static void MarkDestroying(GameObject go)
        {
            go.destroying = true;
            foreach (Transform child in go.transform.children)
            {
                MarkDestroying(child.gameObject);
            }
        }

        private static void SendDestroy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Remove(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                SendDestroy(child.gameObject);
            }
            GameObject.all.Remove(go);
            go.destroyed = true;
        }

        private static void Remove(Component c)
        {
            if (c is MonoBehaviour b)
            {
                b.StopAllCoroutines();
                if (b.awakened)
                {
                    b.Send("OnDestroy");
                }
                behaviours.Remove(b);
            }
            c.gameObject.components.Remove(c);
            c.destroyed = true;
        }
    }
}
