// Part of the plain stand-in for the Unity engine: scroll, mask and layout components as plain state; nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField]
        private RectTransform m_Viewport;

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        public float verticalNormalizedPosition { get; set; }
    }

    public class RectMask2D : UIBehaviour
    {
    }

    public class VerticalLayoutGroup : UIBehaviour
    {
        [SerializeField]
        private float m_Spacing;

        public float spacing
        {
            get => m_Spacing;
            set => m_Spacing = value;
        }
    }
}
