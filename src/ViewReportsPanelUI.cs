/*
 * On each focus, rescans the user's report folder for JSON files and sorts them by full path. It
 * fills the dropdown with their names without extension and shows the first. Choosing an entry
 * reads that whole file into the text.
 */
using System.IO;
using System.Linq;
using BGC.Reports;
using BGC.UI.Panels;
using BGC.Users;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the current user's saved battery reports and shows the selected one.
/// </summary>
public class ViewReportsPanelUI : ModePanel
{
    [SerializeField]
    private MenuManager menuManager;
    [SerializeField]
    private Dropdown reportDropdown;
    [SerializeField]
    private Text reportText;
    [SerializeField]
    private Button backButton;

    /// <summary>
    /// Starts empty, not null, so ShowReport works before the first focus.
    /// </summary>
    private string[] reportPaths = new string[0];

    private void Awake()
    {
        reportDropdown.onValueChanged.AddListener(ShowReport);
        backButton.onClick.AddListener(() => menuManager.PopWindowState());
    }

    public override void FocusAcquired()
    {
        // Directory.GetFiles throws if the folder doesn't exist.
        reportPaths = Directory.GetFiles(ReportElement.ReportDirectory(PlayerData.UserName), "*.json").OrderBy(x => x).ToArray();
        reportDropdown.ClearOptions();
        reportDropdown.AddOptions(reportPaths.Select(Path.GetFileNameWithoutExtension).ToList());
        // Index 0 is fine even with no files, since ShowReport checks the length before indexing.
        ShowReport(0);
    }

    public override void FocusLost()
    {
    }

    private void ShowReport(int index)
    {
        reportText.text = reportPaths.Length == 0 ? "No saved reports." : File.ReadAllText(reportPaths[index]);
    }
}
