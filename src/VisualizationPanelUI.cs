/*
 * Shows an assessment's plots in rows cloned from two templates. ShowVisualization clears the old
 * rows, checks the assessment, sets it up on a clone and builds a two-stimulus renderer. For each
 * stimulus it adds a label row, plus a plot row and a bounds row per plot type. The renderer and
 * the assessment name are kept for SavePressed, whose button stays disabled until a show succeeds.
 */
using System.Collections.Generic;
using System.IO;
using BGC.Audio;
using BGC.Audio.Visualization;
using BGC.IO;
using BGC.Scripting;
using Stimuli;
using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Battery stage that renders an assessment's standard and target stimuli, plots each as waveform, envelope and
/// spectrogram, and saves a chosen one as a WAV file in the data folder's Stimuli directory.
/// </summary>
public class VisualizationPanelUI : ModePanel
{
    /// <summary>
    /// An index into this array is also the renderer's stimulus index and the dropdown's value;
    /// index 0 is the stimulus flagged true in BuildSet.
    /// </summary>
    private static readonly string[] stimulusNames = { "Target", "Standard" };
    private static readonly PlotType[] plotTypes = { PlotType.Waveform, PlotType.Envelope, PlotType.Spectrogram };

    [SerializeField]
    private MenuManager menuManager;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Transform plotArea;
    [SerializeField]
    private Text labelTemplate;
    [SerializeField]
    private RawImage plotTemplate;
    [SerializeField]
    private Dropdown stimulusDropdown;
    [SerializeField]
    private Button saveButton;
    [SerializeField]
    private Text statusText;
    [SerializeField]
    private Button doneButton;

    private string assessmentName;
    private StimulusCollectionRenderer renderer;

    private void Awake()
    {
        saveButton.onClick.AddListener(SavePressed);
        doneButton.onClick.AddListener(() => menuManager.PopWindowState());
    }

    /// <summary>Parameters are set as for a run: variables from the context, controlled values at their first step.</summary>
    public void ShowVisualization(AssessmentInfo assessment, GlobalRuntimeContext context)
    {
        foreach (Transform row in plotArea)
        {
            // Destroy only takes effect at the end of the frame, so the row is hidden at once and
            // the loop over plotArea's children is not disturbed.
            row.gameObject.SetActive(false);
            Destroy(row.gameObject);
        }
        renderer = null;
        assessmentName = assessment.Name;
        titleText.text = "Visualization: " + assessment.Name;
        statusText.text = "";
        stimulusDropdown.ClearOptions();
        saveButton.interactable = false;

        // A null collection makes the count null, and null > 0 is false, so null and empty both
        // give "No stimuli".
        string nothing = !(assessment.StimulusCollection?.Stimuli.Count > 0) ? "No stimuli in assessment"
            : !assessment.GetHasRequiredModules() ? "Missing Module for assessment" : null;
        if (nothing != null)
        {
            statusText.text = $"{nothing}: {assessment.Name}";
            return;
        }

        assessment = assessment.Clone();
        assessment.InitializeParameters(context);
        // This is skipped when there is no algorithm, and the returned handler isn't kept.
        assessment.Algorithm?.GetHandler(context, 0.5);
        renderer = assessment.StimulusCollection.ConstructSound(stimulusNames.Length);
        renderer.BuildSet(new[] { true, false });

        for (int index = 0; index < stimulusNames.Length; index++)
        {
            IBGCStream stimulus = renderer.GetClip(index);
            AddRow(labelTemplate, stimulusNames[index]).text =
                $"{stimulusNames[index]}: {stimulus.Duration():0.000} s, {stimulus.Channels} channels";
            foreach (PlotType plotType in plotTypes)
            {
                PlotData plot = renderer.GenerateGraphic(index, plotType);
                AddRow(plotTemplate, $"{stimulusNames[index]} {plotType}").texture = plot.plot;
                // Only SimplePlotData carries bounds; any other plot gets an "empty" label.
                AddRow(labelTemplate, $"{stimulusNames[index]} {plotType} Bounds").text = plot is SimplePlotData bounded
                    ? $"{plotType}: x {bounded.xBounds.x:0.###} to {bounded.xBounds.y:0.###}, y {bounded.yBounds.x:0.####} to {bounded.yBounds.y:0.####}"
                    : $"{plotType}: empty";
            }
        }

        stimulusDropdown.AddOptions(new List<string>(stimulusNames));
        saveButton.interactable = true;
    }

    private T AddRow<T>(T template, string name) where T : Component
    {
        T row = Instantiate(template, plotArea);
        row.name = name;
        return row;
    }

    private void SavePressed()
    {
        // The dropdown's value picks both the name and the renderer's stimulus, since the options
        // were added in stimulusNames order.
        string name = FilePath.SanitizeForFilename($"{assessmentName} {stimulusNames[stimulusDropdown.value]}", '_', "Stimulus");
        string path = Path.Combine(DataManagement.PathForDataSubDirectory("Stimuli"), name + ".wav");
        // File.Delete doesn't throw for a missing file. Clearing any old file means the check
        // below reports on this save only.
        File.Delete(path);
        renderer.Save(stimulusDropdown.value, path);
        statusText.text = (File.Exists(path) ? "Saved " : "Could not save ") + path;
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
