/*
 * Wires the title panel's three buttons so that each pushes its window state on the menu manager.
 * The panel needs to do nothing when focus changes.
 */
using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The title screen: leads to the reports, settings and manage screens.
/// </summary>
public class TitleScreenUI : ModePanel
{
    [SerializeField]
    private MenuManager menuManager;
    [SerializeField]
    private Button reportsButton;
    [SerializeField]
    private Button settingsButton;
    [SerializeField]
    private Button assessmentsButton;

    /// <summary>
    /// Listeners are added once in Awake, so each click pushes one state.
    /// </summary>
    private void Awake()
    {
        reportsButton.onClick.AddListener(() => menuManager.PushWindowState(MenuManager.WindowState.ViewReports));
        settingsButton.onClick.AddListener(() => menuManager.PushWindowState(MenuManager.WindowState.Settings));
        // The assessments button opens the Manage state.
        assessmentsButton.onClick.AddListener(() => menuManager.PushWindowState(MenuManager.WindowState.Manage));
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
