using BGC.UI.Dialogs;
using BGC.UI.Panels;
using BGC.Users;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The first screen: chooses the user before the title screen.
/// </summary>
public class SettingsInnerPanel : ModePanel
{
    [SerializeField]
    private MenuManager menuManager;
    [SerializeField]
    private InputField userNameField;
    [SerializeField]
    private Button continueButton;

    private void Awake()
    {
        continueButton.onClick.AddListener(ContinuePressed);
    }

    public override void FocusAcquired()
    {
        userNameField.text = PlayerData.UserName ?? "";
    }

    public override void FocusLost()
    {
    }

    /// <summary>
    /// This screen is the root of the navigation, so going on from it starts a fresh history.
    /// </summary>
    private void ContinuePressed()
    {
        string userName = userNameField.text.Trim();
        if (userName == "")
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Info, "Invalid Name", "Enter a user name before going on.");
            return;
        }

        if (userName != PlayerData.UserName)
        {
            PlayerData.UserName = userName;
            PlayerData.Save();
        }

        menuManager.ClearWindowStack();
        menuManager.PushWindowState(MenuManager.WindowState.Title);
    }
}
