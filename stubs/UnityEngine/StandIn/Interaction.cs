// Part of the plain stand-in for the Unity engine: what a user does to the UI, for a host or tests (not part of Unity's API).
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    public static class Interaction
    {
        /// <summary>
        /// Clicks the target's object as the event system would: every enabled IPointerClickHandler on it is called,
        /// if the object is active in the hierarchy. A Button then fires onClick only when interactable.
        /// Exceptions are logged, not thrown.
        /// </summary>
        public static void Click(Component target)
        {
            if (!target.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
            {
                if (handler is Behaviour { enabled: false })
                {
                    continue;
                }
                try
                {
                    handler.OnPointerClick(new PointerEventData(null));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Types text into an active, interactable field and ends the edit (onValueChanged, then onEndEdit).
        /// </summary>
        public static void Type(InputField field, string text)
        {
            if (!field.Pressable)
            {
                return;
            }
            try
            {
                field.text = text;
                field.onEndEdit.Invoke(field.text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Picks an option of a dropdown (onValueChanged when it changes). Exceptions are logged.</summary>
        public static void Select(Dropdown dropdown, int index)
        {
            try
            {
                dropdown.value = index;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void MoveMouse(Vector3 position) => Input.mousePosition = position;
    }
}
