// Part of the plain stand-in for the Unity engine: a scene object holding components, with activation state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        internal bool isAsset;
        internal bool destroying;

        public GameObject(string name)
        {
            this.name = name;
            // Every GameObject made here gets a RectTransform, whereas in Unity a new GameObject
            // gets a plain Transform.
            transform = new RectTransform();
            Attach(transform);
            all.Add(this);
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.active || t.gameObject.isAsset)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive != activeInHierarchy)
            {
                RefreshTree();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, nonPublic: true);
            Attach(c);
            c.Refresh();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        /// <summary>
        /// Searches this object first, then its children depth-first, skipping children whose activeSelf is false
        /// unless includeInactive.
        /// </summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T found = GetComponent<T>();
            if (found != null)
            {
                return found;
            }
            foreach (Transform child in transform.children)
            {
                if (includeInactive || child.gameObject.activeSelf)
                {
                    found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour behaviour)
            {
                StandIn.PlayerLoop.behaviours.Add(behaviour);
            }
        }

        internal void SetActiveSilently(bool value) => active = value;

        /// <summary>
        /// Brings every component of this subtree in line with its current state (Awake, OnEnable, OnDisable).
        /// </summary>
        internal void RefreshTree()
        {
            foreach (Component c in components.ToArray())
            {
                c.Refresh();
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.RefreshTree();
            }
        }
    }
}
