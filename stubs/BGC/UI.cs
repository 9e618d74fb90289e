// Working replacement of the maker's toolkit, called members only: modal dialogs, mode panels and their manager, status panel.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BGC.UI.Dialogs
{
    /// <summary>The scene's modal dialog; Initialize registers it for the static Show methods.</summary>
    public class ModalDialog : MonoBehaviour
    {
        /// <summary>Ok..Warning show one button; YesNo, Confirm and ConfirmCancel show two.</summary>
        public enum Mode
        {
            Ok,
            Okay = Ok,
            OK = Ok,
            Info,
            Alert,
            Warning,
            YesNo,
            Confirm,
            ConfirmCancel
        }

        /// <summary>The first button answers Yes (= Confirm = Positive), the second No (= Cancel = Negative).</summary>
        public enum Response
        {
            Yes,
            Confirm = Yes,
            Positive = Yes,
            No,
            Cancel = No,
            Negative = No,
            Neutral
        }

        [SerializeField] private Text title = null;
        [SerializeField] private Text body = null;
        [SerializeField] private Button button1 = null;
        [SerializeField] private Button button2 = null;
        [SerializeField] private Button button3 = null;

        private static ModalDialog instance;
        private Action<Response> callback;

        /// <summary>Registers this dialog for the static Show methods, hooks its buttons and hides it.</summary>
        public void Initialize()
        {
            instance = this;
            button1.onClick.AddListener(() => Press(Response.Yes));
            button2.onClick.AddListener(() => Press(Response.No));
            button3.onClick.AddListener(() => Press(Response.Neutral));
            gameObject.SetActive(false);
        }

        public static void ShowSimpleModal(Mode mode, string title, string body, Action<Response> callback = null)
        {
            switch (mode)
            {
                case Mode.YesNo:
                    ShowCustomSimpleModal(title, body, "Yes", "No", null, callback);
                    break;
                case Mode.Confirm:
                case Mode.ConfirmCancel:
                    ShowCustomSimpleModal(title, body, "Confirm", "Cancel", null, callback);
                    break;
                default:
                    ShowCustomSimpleModal(title, body, "OK", null, null, callback);
                    break;
            }
        }

        /// <summary>A null button label hides that button; the third button answers Neutral.</summary>
        public static void ShowCustomSimpleModal(string title, string body, string button1, string button2, string button3, Action<Response> callback)
        {
            instance.title.text = title;
            instance.body.text = body;
            SetButton(instance.button1, button1);
            SetButton(instance.button2, button2);
            SetButton(instance.button3, button3);
            instance.callback = callback;
            instance.gameObject.SetActive(true);
        }

        private static void SetButton(Button button, string label)
        {
            button.gameObject.SetActive(label != null);
            button.GetComponentInChildren<Text>(true).text = label ?? "";
        }

        /// <summary>Hides the dialog first, so that the callback may show the next one.</summary>
        private void Press(Response response)
        {
            Action<Response> answer = callback;
            callback = null;
            gameObject.SetActive(false);
            answer?.Invoke(response);
        }
    }
}

namespace BGC.UI.Panels
{
    /// <summary>A full-screen panel the ModePanelManager switches to and from.</summary>
    public abstract class ModePanel : MonoBehaviour
    {
        public abstract void FocusAcquired();
        public abstract void FocusLost();
    }

    /// <summary>Transition style of a panel change.</summary>
    public enum ShowPanelMode
    {
        ShowNormal,
        Forward,
        Backup,
        SubForward,
        Reveal
    }

    /// <summary>Shows one ModePanel at a time: the old one loses focus and hides, the new one shows and gains focus.</summary>
    public class ModePanelManager : MonoBehaviour
    {
        private ModePanel currentPanel;

        /// <summary>Also hides every other panel among this object's children, whatever they showed before.</summary>
        public void ImmediatePanelSet(ModePanel panel)
        {
            foreach (Transform child in transform)
            {
                ModePanel other = child.GetComponent<ModePanel>();
                if (other != null && other != panel && other != currentPanel)
                {
                    other.gameObject.SetActive(false);
                }
            }
            SetPanelActive(panel, ShowPanelMode.ShowNormal);
        }

        /// <summary>Not animated: every mode changes panels at once. Showing the current panel again refocuses it.</summary>
        public void SetPanelActive(ModePanel panel, ShowPanelMode mode)
        {
            if (currentPanel != null)
            {
                currentPanel.FocusLost();
                if (currentPanel != panel)
                {
                    currentPanel.gameObject.SetActive(false);
                }
            }
            currentPanel = panel;
            panel.gameObject.SetActive(true);
            panel.FocusAcquired();
        }
    }

    public class StatusPanel : MonoBehaviour
    {
        [SerializeField] private Text title = null;
        [SerializeField] private Text status = null;

        public string Title { set => title.text = value; }
        public string Status { set => status.text = value; }
    }
}

namespace BGC.Extensions
{
    public static class RectTransformExtensions
    {
        /// <summary>True when every corner of child lies inside viewport.</summary>
        public static bool IsChildFullyVisible(this RectTransform viewport, RectTransform child)
        {
            Vector3 v = viewport.position;
            Vector3 c = child.position;
            Rect vr = viewport.rect;
            Rect cr = child.rect;
            return c.x + cr.x >= v.x + vr.x && c.x + cr.x + cr.width <= v.x + vr.x + vr.width &&
                c.y + cr.y >= v.y + vr.y && c.y + cr.y + cr.height <= v.y + vr.y + vr.height;
        }
    }
}
