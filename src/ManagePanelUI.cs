using System.Linq;
using BGC.UI.Panels;
using Serialization;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the saved batteries and shared assessments to run or edit.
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

    [SerializeField]
    private Button backButton;

    private void Awake()
    {
        runBatteryButton.onClick.AddListener(() => menuManager.RunBattery(BatterySerialization.GetBattery(Selected(batteryDropdown))));
        editBatteryButton.onClick.AddListener(() => menuManager.PushBatteryToEditor(Selected(batteryDropdown)));
        newBatteryButton.onClick.AddListener(() => menuManager.PushBatteryToEditor(""));
        editAssessmentButton.onClick.AddListener(() =>
        {
            string name = Selected(assessmentDropdown);
            menuManager.PushSharedAssessmentToEditor(AssessmentSerialization.GetSharedAssessment(name) ?? new AssessmentInfo { Name = name });
        });
        newAssessmentButton.onClick.AddListener(NewAssessmentPressed);
        backButton.onClick.AddListener(() => menuManager.PopWindowState());
    }

    public override void FocusAcquired()
    {
        Fill(batteryDropdown, BatterySerialization.GetBatteryNames().ToList());
        runBatteryButton.interactable = editBatteryButton.interactable = batteryDropdown.options.Count > 0;

        Fill(assessmentDropdown, AssessmentSerialization.GetSharedAssessmentNames().ToList());
        editAssessmentButton.interactable = assessmentDropdown.options.Count > 0;
    }

    public override void FocusLost()
    {
    }

    private static void Fill(Dropdown dropdown, System.Collections.Generic.List<string> names)
    {
        dropdown.ClearOptions();
        dropdown.AddOptions(names);
    }

    private static string Selected(Dropdown dropdown) => dropdown.options[dropdown.value].text;

    private void NewAssessmentPressed()
    {
        string name = newAssessmentNameField.text.Trim();
        AssessmentInfo assessment = new AssessmentInfo { Name = name == "" ? "New Assessment" : name };
        PropertyGroupExtensions.BuildPartialPropertyGroup(assessment);
        menuManager.PushSharedAssessmentToEditor(assessment);
    }
}
