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

        private static ModalDialog instance;

        public void Initialize() => instance = this;

        public static void ShowSimpleModal(Mode mode, string title, string body, Action<Response> callback = null) =>
            throw new NotImplementedException("waits for: start");

        /// <summary>A null button label hides that button; the third button answers Neutral.</summary>
        public static void ShowCustomSimpleModal(string title, string body, string button1, string button2, string button3, Action<Response> callback) =>
            throw new NotImplementedException("waits for: start");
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
        public void ImmediatePanelSet(ModePanel panel) => throw new NotImplementedException("waits for: start");

        public void SetPanelActive(ModePanel panel, ShowPanelMode mode) => throw new NotImplementedException("waits for: start");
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
        public static bool IsChildFullyVisible(this RectTransform viewport, RectTransform child) =>
            throw new NotImplementedException("waits for: battery editor widgets");
    }
}
