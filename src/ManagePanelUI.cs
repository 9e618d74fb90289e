/*
 * Fills the battery and shared-assessment dropdowns from storage each time the panel gains focus,
 * enables run and edit only when a list has entries, and hands the chosen item to the menu
 * manager. Module availability comes from the three libraries that Awake initializes. It is shown
 * beside a download state string per module that this panel keeps: null when no download ran or
 * the last one succeeded, a "downloading" text while one runs, or "download failed". Each download
 * sets its state, calls ShowModules at once and again when it completes.
 */
using System.ComponentModel;
using System.Linq;
using BGC.UI.Panels;
using Serialization;
using Stimuli;
using Stimuli.DichoticSentences;
using Stimuli.PreBuiltNoise;
using Stimuli.SpatialRelease;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the saved batteries and shared assessments to run or edit, and the speech and noise modules, offering to
/// download the missing ones.
/// </summary>
public class ManagePanelUI : ModePanel
{
    [SerializeField]
    private MenuManager menuManager;

    [Header("Batteries")]
    [SerializeField]
    private Dropdown batteryDropdown;
    [SerializeField]
    private Button runBatteryButton;
    [SerializeField]
    private Button editBatteryButton;
    [SerializeField]
    private Button newBatteryButton;

    [Header("Shared Assessments")]
    [SerializeField]
    private Dropdown assessmentDropdown;
    [SerializeField]
    private Button editAssessmentButton;
    [SerializeField]
    private InputField newAssessmentNameField;
    [SerializeField]
    private Button newAssessmentButton;

    [Header("Modules")]
    [SerializeField]
    private Text modulesText;
    [SerializeField]
    private Button downloadCRMButton;
    [SerializeField]
    private Button downloadDSIButton;
    [SerializeField]
    private Button downloadTENButton;

    [SerializeField]
    private Button backButton;

    /// <summary>Per module, what its download is doing (null when none ran).</summary>
    private string crmState, dsiState, tenState;

    private void Awake()
    {
        // Initialized before any availability query or download the buttons can trigger.
        SpatialReleaseLibrary.Initialize();
        DichoticSentencesLibrary.Initialize();
        PreBuiltNoiseLibrary.Initialize();
        downloadCRMButton.onClick.AddListener(DownloadCRM);
        downloadDSIButton.onClick.AddListener(() =>
        {
            // Set before the download starts so the ShowModules call below already disables the
            // button.
            dsiState = "downloading";
            DichoticSentencesLibrary.DownloadDichoticSentences((_, e) =>
            {
                // On success the downloaded sentences are loaded; otherwise the state becomes
                // "download failed".
                dsiState = Finished(e, DichoticSentencesLibrary.LoadDownloadedSentencesAsync);
                ShowModules();
            });
            ShowModules();
        });
        downloadTENButton.onClick.AddListener(() =>
        {
            tenState = "downloading";
            PreBuiltNoiseLibrary.DownloadTEN((_, e) =>
            {
                // TEN has no load step; on failure its stub file is deleted, since that file
                // exists from the start of the download.
                tenState = Finished(e, null, PreBuiltNoiseLibrary.DeleteFailedStub);
                ShowModules();
            });
            ShowModules();
        });
        // Run and edit take the dropdown's current option; FocusAcquired disables both while the
        // list is empty.
        runBatteryButton.onClick.AddListener(() => menuManager.RunBattery(BatterySerialization.GetBattery(Selected(batteryDropdown))));
        editBatteryButton.onClick.AddListener(() => menuManager.PushBatteryToEditor(Selected(batteryDropdown)));
        newBatteryButton.onClick.AddListener(() => menuManager.PushBatteryToEditor(""));
        editAssessmentButton.onClick.AddListener(() =>
        {
            string name = Selected(assessmentDropdown);
            // A listed name that returns no assessment still opens the editor, on a fresh
            // assessment under that name.
            menuManager.PushSharedAssessmentToEditor(AssessmentSerialization.GetSharedAssessment(name) ?? new AssessmentInfo { Name = name });
        });
        newAssessmentButton.onClick.AddListener(NewAssessmentPressed);
        backButton.onClick.AddListener(() => menuManager.PopWindowState());
    }

    public override void FocusAcquired()
    {
        // Refilled on every focus, so the lists reflect what storage holds each time the panel
        // returns.
        Fill(batteryDropdown, BatterySerialization.GetBatteryNames().ToList());
        runBatteryButton.interactable = editBatteryButton.interactable = batteryDropdown.options.Count > 0;

        Fill(assessmentDropdown, AssessmentSerialization.GetSharedAssessmentNames().ToList());
        editAssessmentButton.interactable = assessmentDropdown.options.Count > 0;
        ShowModules();
    }

    public override void FocusLost()
    {
    }

    private static void Fill(Dropdown dropdown, System.Collections.Generic.List<string> names)
    {
        dropdown.ClearOptions();
        dropdown.AddOptions(names);
    }

    /// <summary>
    /// Needs at least one option; the buttons that call it are disabled when there is none.
    /// </summary>
    private static string Selected(Dropdown dropdown) => dropdown.options[dropdown.value].text;

    private void ShowModules()
    {
        bool crm = SpatialReleaseLibrary.GetCRMAvailable();
        bool dsi = DichoticSentencesLibrary.GetDichoticSentencesAvailable();
        bool ten = PreBuiltNoiseLibrary.GetTENAvailable();
        modulesText.text = $"CRM Corpus: {State(crm, crmState)}\nDichotic Sentences: {State(dsi, dsiState)}\nTEN Noise: {State(ten, tenState)}";
        // A button is usable only while its module is absent and no download of it runs, so a
        // failed download re-enables it.
        downloadCRMButton.interactable = !crm && !Downloading(crmState);
        downloadDSIButton.interactable = !dsi && !Downloading(dsiState);
        downloadTENButton.interactable = !ten && !Downloading(tenState);
    }

    /// <summary>The TEN noise file exists from the start of its download, so a download in progress shows first.</summary>
    private static string State(bool present, string download) => Downloading(download) || !present ? download ?? "absent" : "present";

    /// <summary>
    /// True only for states starting with "downloading"; null and "download failed" give false.
    /// </summary>
    private static bool Downloading(string state) => state?.StartsWith("downloading") == true;

    /// <summary>The talkers missing are downloaded at once; the state counts those done.</summary>
    private void DownloadCRM()
    {
        // Checks every Talker value from 0 up to, not including, MAX and keeps those not yet
        // available; e.g. with five missing, the state starts as "downloading (0 of 5 talkers)".
        Talker[] missing = Enumerable.Range(0, (int)Talker.MAX).Select(x => (Talker)x).Where(x => !SpatialReleaseLibrary.GetCRMTalkerAvailable(x)).ToArray();
        int done = 0;
        bool failed = false;
        crmState = $"downloading (0 of {missing.Length} talkers)";
        foreach (Talker talker in missing)
        {
            SpatialReleaseLibrary.DownloadCRMTalker(talker, (_, e) =>
            {
                // failed stays true once any talker fails; each talker that succeeds is loaded as
                // it finishes.
                failed |= Finished(e, () => SpatialReleaseLibrary.LoadDownloadedTalkerAsync(talker)) != null;
                // done counts completions of either outcome, and the last one sets null if all
                // succeeded or "download failed"; e.g. with 3 missing the state goes "1 of 3", "2
                // of 3", then null.
                crmState = ++done < missing.Length ? $"downloading ({done} of {missing.Length} talkers)" : failed ? "download failed" : null;
                ShowModules();
            });
        }
        ShowModules();
    }

    /// <summary>Runs loaded after a good download, else failed; null or "download failed".</summary>
    private static string Finished(AsyncCompletedEventArgs e, System.Action loaded, System.Action failed = null)
    {
        // A cancelled download counts as failed even without an error, and then logs an empty
        // message.
        if (e.Error == null && !e.Cancelled)
        {
            loaded?.Invoke();
            return null;
        }
        Debug.Log("Module download failed: " + e.Error?.Message);
        failed?.Invoke();
        return "download failed";
    }

    private void NewAssessmentPressed()
    {
        // A blank or all-space name becomes "New Assessment"; nothing is saved here, the
        // assessment only goes to the editor.
        string name = newAssessmentNameField.text.Trim();
        AssessmentInfo assessment = new AssessmentInfo { Name = name == "" ? "New Assessment" : name };
        PropertyGroupExtensions.BuildPartialPropertyGroup(assessment);
        menuManager.PushSharedAssessmentToEditor(assessment);
    }
}
