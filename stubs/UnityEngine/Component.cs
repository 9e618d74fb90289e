// Part of the plain stand-in for the Unity engine: Component and Behaviour.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;

        public Transform transform => go.transform;

        internal override string GetName() => go.name;

        internal override void SetName(string value) => go.name = value;

        public T GetComponent<T>() => go.GetComponent<T>();

        public T[] GetComponents<T>() => go.GetComponents<T>();

        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);

        internal virtual void Refresh()
        {
        }
    }

    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Internal in this stub, while Unity exposes isActiveAndEnabled as a public property.
        /// </summary>
        internal bool IsActiveAndEnabled => m_Enabled && go.activeInHierarchy;
    }
}
