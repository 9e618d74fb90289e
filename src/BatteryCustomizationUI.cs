/*
 * Drives the battery editor panel, where a user builds an ordered list of stages, selects one to
 * inspect, test, edit, reorder or remove, and then saves or runs the result. Each stage is wrapped
 * in a BatteryStageUIInfo that owns one button. The wrappers are kept both in a list, whose order
 * is the stage order and must match the buttons' sibling order, and in a dictionary keyed by
 * wrapper ID for lookups from button clicks. activeStageID names the selected wrapper, or -1 for
 * none, and UpdateSelection runs after each change so buttons and the info panel agree. Saving may
 * need a second confirm step, with the pending battery kept in tempBatteryInfo between the two
 * calls.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using Serialization;
using Stimuli;
using BGC.UI.Dialogs;
using BGC.UI.Panels;

public class BatteryCustomizationUI : ModePanel
{
    #region EngineReferences
    [Header("Engine References")]
    [SerializeField]
    private MenuManager menuManager;
    [SerializeField]
    private InfoPanelControl infoPanelControl;
    [SerializeField]
    private AddBatteryStagePanelControl addSpecialPanelControl;
    #endregion
    #region BatteryFields
    [Header("Battery Fields and Panels")]
    [SerializeField]
    private InputField batteryNameInputField;
    [SerializeField]
    private InputField batteryDescriptionInputField;
    #endregion
    #region BatteryStageFields
    [Header("Battery Stage Fields and Panels")]
    [SerializeField]
    private GameObject batteryStageScrollArea;
    #endregion
    #region BatteryStageButtons
    [Header("Battery Stage Button")]
    [SerializeField]
    private Button moveUpButton;
    [SerializeField]
    private Button removeButton;
    [SerializeField]
    private Button moveDownButton;
    [SerializeField]
    private Button addSpecialButton;
    [SerializeField]
    private Button testStageButton;
    [SerializeField]
    private Button editStageButton;
    #endregion
    #region CustomizeTaskButtons
    [Header("Customize Battery Buttons")]
    [SerializeField]
    private Button saveButton;
    [SerializeField]
    private Button runButton;
    [SerializeField]
    private Button cancelButton;
    #endregion
    #region Prefabs
    [Header("Prefabs")]
    [SerializeField]
    private GameObject taskTextButton;
    #endregion

    /// <summary>
    /// Lookup from a wrapper ID to its wrapper; holds the same wrappers as batteryStageInfoList, so
    /// every add and remove must touch both.
    /// </summary>
    private readonly Dictionary<int, BatteryStageUIInfo> batteryStageIDInfoMap = new Dictionary<int, BatteryStageUIInfo>();
    /// <summary>
    /// Stage order of the battery being edited; index i should match the sibling index of that
    /// wrapper's button.
    /// </summary>
    private readonly List<BatteryStageUIInfo> batteryStageInfoList = new List<BatteryStageUIInfo>();
    /// <summary>
    /// ID of the selected wrapper, or -1 when nothing is selected.
    /// </summary>
    private int activeStageID = -1;

    /// <summary>
    /// Drives the info panel and the Test and Edit buttons; it can outlive activeStageID, because
    /// DeselectCurrent clears it only when notify is true.
    /// </summary>
    private BatteryStageUIInfo lastSelectedStageInfo;
    /// <summary>
    /// Carries a battery from SaveBattery to OverwriteQueryListener while the overwrite dialog is
    /// open; RunBattery also stores the battery it starts here.
    /// </summary>
    private BatteryInfo tempBatteryInfo; // Storage for overwrites

    private void Awake()
    {
        saveButton.onClick.AddListener(SaveBattery);
        runButton.onClick.AddListener(RunBattery);
        cancelButton.onClick.AddListener(CancelButtonClicked);

        testStageButton.onClick.AddListener(TestButtonClicked);
        editStageButton.onClick.AddListener(EditButtonClicked);

        removeButton.onClick.AddListener(RemoveSelectedAssessment);
        // The add-stage panel is opened directly; this class only receives the resulting wrappers
        // through AddUIInfo.
        addSpecialButton.onClick.AddListener(addSpecialPanelControl.OpenAddSpecialPanel);

        moveUpButton.onClick.AddListener(() => MoveSelectedStage(true));
        moveDownButton.onClick.AddListener(() => MoveSelectedStage(false));
    }

    public override void FocusAcquired()
    {
        // Clears the highlight and selection left from an earlier visit, then refreshes so the
        // info panel and stage buttons show no selection.
        DeselectCurrent();
        lastSelectedStageInfo = null;
        UpdateSelection(); // Refresh display
    }

    public override void FocusLost()
    {
        // No action necessary
    }

    #region UIEventListeners
    /// <summary>
    /// Toggles selection for the wrapper with this ID: pressing the selected stage deselects it,
    /// pressing another moves the highlight. Example: with 3 selected, pressing 5 unhighlights 3
    /// and highlights 5; pressing 3 again leaves -1.
    /// </summary>
    public void BatteryButtonPressed(int index)
    {
        if (activeStageID > -1)
        {
            batteryStageIDInfoMap[activeStageID].SetButtonState(false);
        }

        if (index != activeStageID)
        {
            activeStageID = index;
            batteryStageIDInfoMap[activeStageID].SetButtonState(true);
            lastSelectedStageInfo = batteryStageIDInfoMap[activeStageID];
        }
        else
        {
            activeStageID = -1;
            lastSelectedStageInfo = null;
        }

        UpdateSelection();
    }

    #endregion


    /// <summary>
    /// Replaces every wrapper with fresh ones built from the given stages, in their given order.
    /// </summary>
    public void FillBatteryStages(List<BatteryStageInfo> batteryStageInfoList)
    {
        // Remove current Task UI elements
        foreach (BatteryStageUIInfo existingInfo in batteryStageIDInfoMap.Values.ToArray())
        {
            RemoveBatteryStage(existingInfo);
        }

        // Insert UI elements
        foreach (BatteryStageInfo stageInfo in batteryStageInfoList)
        {
            AddUIInfo(new BatteryStageUIInfo(stageInfo));
        }

        // Reassemble
        for (int i = 0; i < this.batteryStageInfoList.Count; i++)
        {
            this.batteryStageInfoList[i].SetButtonPosition(i);
        }
    }

    /// <summary>
    /// Appends the wrapper as the last stage and creates its button; Dictionary.Add throws if a
    /// wrapper with the same ID is already present.
    /// </summary>
    public void AddUIInfo(BatteryStageUIInfo newUIInfo)
    {
        batteryStageInfoList.Add(newUIInfo);
        newUIInfo.AddToUI(batteryStageScrollArea, this, taskTextButton);
        batteryStageIDInfoMap.Add(newUIInfo.ID, newUIInfo);
    }

    /// <summary>
    /// Removes one wrapper and its button; an unknown ID is logged and ignored.
    /// </summary>
    private void RemoveBatteryStage(BatteryStageUIInfo info)
    {
        if (!batteryStageIDInfoMap.ContainsKey(info.ID))
        {
            Debug.LogError($"Tried to remove assessment that wasn't present: {info.StageInfo.DisplayText}  id: {info.ID}");
            return;
        }

        // Clears the selection before the entry disappears, so UpdateSelection never looks up a
        // removed ID.
        if (info.ID == activeStageID)
        {
            activeStageID = -1;
            lastSelectedStageInfo = null;
            UpdateSelection();
        }

        info.DestroyButton();
        batteryStageIDInfoMap.Remove(info.ID);
        batteryStageInfoList.Remove(info);
    }

    /// <summary>
    /// Does nothing when no stage is selected.
    /// </summary>
    public void RemoveSelectedAssessment()
    {
        if (activeStageID > -1)
        {
            batteryStageIDInfoMap[activeStageID].DestroyButton();
            // The list removal comes before the dictionary removal because it finds the wrapper
            // through the dictionary entry.
            batteryStageInfoList.Remove(batteryStageIDInfoMap[activeStageID]);
            batteryStageIDInfoMap.Remove(activeStageID);

            activeStageID = -1;
            lastSelectedStageInfo = null;
            UpdateSelection();
        }
    }

    /// <summary>
    /// Swaps the selected stage with its neighbour in both the button order and the list. Example:
    /// order A, B, C with B selected; moving up gives swapIndex 0 and order B, A, C.
    /// </summary>
    private void MoveSelectedStage(bool up)
    {
        int currentIndex = batteryStageInfoList.IndexOf(batteryStageIDInfoMap[activeStageID]);

        // The top stage cannot move up and the bottom one cannot move down.
        if (currentIndex == (up ? 0 : batteryStageInfoList.Count - 1)) // end of list already
        {
            return;
        }

        int swapIndex = currentIndex + (up ? -1 : 1);

        batteryStageIDInfoMap[activeStageID].AdjustButtonPosition(up ? -1 : 1);
        BatteryStageUIInfo swapped = batteryStageInfoList[swapIndex];
        batteryStageInfoList[swapIndex] = batteryStageInfoList[currentIndex];
        batteryStageInfoList[currentIndex] = swapped;

        // Forces a layout pass so the moved button's position is current before UpdateSelection
        // scrolls to it.
        Canvas.ForceUpdateCanvases();
        UpdateSelection();
    }

    /// <summary>
    /// Starts a run of the current stages without saving; a blank name falls back to "tempTest".
    /// </summary>
    public void RunBattery()
    {
        string batteryName = batteryNameInputField.text.Trim();
        if (batteryName == "")
        {
            batteryName = "tempTest";
        }

        tempBatteryInfo = new BatteryInfo(batteryName, batteryDescriptionInputField.text, standard: false);
        // Uses the wrappers' own stage objects, where SerializeCurrentBattery uses clones.
        tempBatteryInfo.batteryStages.AddRange(batteryStageInfoList.Select(x => x.StageInfo));

        menuManager.RunBattery(tempBatteryInfo);
    }

    /// <summary>
    /// Syncs every selection-dependent control with activeStageID and lastSelectedStageInfo. Move
    /// Up is disabled at index 0 and Move Down at the last index; with 3 stages and index 2
    /// selected, only Move Up is enabled.
    /// </summary>
    public void UpdateSelection()
    {
        bool itemSelected = activeStageID > -1;

        removeButton.interactable = itemSelected;

        int selectedIndex = itemSelected ? batteryStageInfoList.IndexOf(batteryStageIDInfoMap[activeStageID]) : -1;
        moveUpButton.interactable = itemSelected && selectedIndex != 0;
        moveDownButton.interactable = itemSelected && selectedIndex != batteryStageInfoList.Count - 1;

        if (activeStageID != -1)
        {
            // Scrolls the list so the selected button is in view.
            batteryStageIDInfoMap[activeStageID].SetProperScrollPosition();

            infoPanelControl.ShowBatteryStage(lastSelectedStageInfo.StageInfo);
        }
        else
        {
            infoPanelControl.ClearPanel();
        }

        // Test depends on lastSelectedStageInfo rather than activeStageID and stays disabled for
        // Script stages.
        testStageButton.interactable = lastSelectedStageInfo != null && lastSelectedStageInfo.StageType != BatteryStageType.Script;
        editStageButton.interactable = itemSelected;
    }

    /// <summary>
    /// Removes the highlight and selection; lastSelectedStageInfo, and so the Test button, are
    /// cleared only when notify is true.
    /// </summary>
    public void DeselectCurrent(bool notify = false)
    {
        if (activeStageID != -1)
        {
            // The selected entry may already be gone from the dictionary, so its button is reset
            // only when it is still present.
            if (batteryStageIDInfoMap.ContainsKey(activeStageID))
            {
                batteryStageIDInfoMap[activeStageID].SetButtonState(false);
            }

            activeStageID = -1;
            if (notify)
            {
                lastSelectedStageInfo = null;
            }
            UpdateSelection();
        }
    }

    /// <summary>
    /// Selects a wrapper on behalf of other code; null or an ID not in this battery clears the
    /// selection.
    /// </summary>
    public void ExternalHighlightStage(BatteryStageUIInfo info)
    {
        if (info == null)
        {
            DeselectCurrent();
            return;
        }

        if (batteryStageIDInfoMap.ContainsKey(info.ID))
        {
            Canvas.ForceUpdateCanvases();
            // Skipped when the wrapper is already selected, because BatteryButtonPressed would
            // otherwise toggle it off.
            if (activeStageID != info.ID)
            {
                BatteryButtonPressed(info.ID);
            }
        }
        else
        {
            DeselectCurrent();
        }
    }

    /// <summary>
    /// Loads a saved battery by name into the editor; an empty name or a name GetBattery cannot
    /// find leaves an empty editor with blank fields.
    /// </summary>
    public void FillSelectedBattery(string batteryName)
    {
        BatteryInfo batteryInfo;
        if (batteryName != "" && (batteryInfo = Serialization.BatterySerialization.GetBattery(batteryName)) != null)
        {
            // The stages come from a Clone of the loaded battery rather than from the loaded
            // battery itself.
            FillBatteryStages(batteryInfo.Clone(batteryInfo.Name).batteryStages);
            batteryNameInputField.text = batteryInfo.Name;
            batteryDescriptionInputField.text = batteryInfo.Description;
        }
        else
        {
            FillBatteryStages(new List<BatteryStageInfo>());
            batteryNameInputField.text = "";
            batteryDescriptionInputField.text = "";
        }
    }

    #region Battery IO

    /// <summary>
    /// A blank name shows a dialog and refocuses the name field. Otherwise it first tries to save
    /// without overwriting, and the result picks the dialog shown.
    /// </summary>
    private void SaveBattery()
    {
        if (string.IsNullOrWhiteSpace(batteryNameInputField.text))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Info, "Invalid Name", "You must enter a name for the battery before you can save it.",
                _ =>
                {
                    batteryNameInputField.ActivateInputField();
                    batteryNameInputField.Select();
                });
        }
        else
        {
            BatteryInfo currentBattery = SerializeCurrentBattery();
            SaveDataResult saveResult = BatterySerialization.AddBattery(currentBattery, overwrite: false);
            switch (saveResult)
            {
                case SaveDataResult.SavedNew:
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Info, "Battery Saved",
                        $"Your battery has been successfully saved.");
                    break;
                case SaveDataResult.Overwritten:
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Info, "Battery Saved",
                        $"Your battery has been successfully overwritten.");
                    break;
                case SaveDataResult.OverwriteLocked:
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Info, "Invalid Name",
                        $"You cannot overwrite the battery named \"{batteryNameInputField.text.Trim()}\" because it is a locked default.", _ =>
                        {
                            // Re-select text for easy modification
                            batteryNameInputField.ActivateInputField();
                            batteryNameInputField.Select();
                            batteryNameInputField.selectionAnchorPosition = 0;
                            batteryNameInputField.selectionFocusPosition = batteryNameInputField.text.Length;
                        });
                    break;
                // An existing battery with this name needs confirmation; the battery is kept so
                // OverwriteQueryListener can save it with overwrite set.
                case SaveDataResult.OverwriteQuery:
                    tempBatteryInfo = currentBattery;
                    ModalDialog.ShowCustomSimpleModal("Overwrite Battery?",
                        $"Are you sure you want to overwrite the Battery named \"{batteryNameInputField.text.Trim()}\"?",
                        "Overwrite", "Cancel", null, OverwriteQueryListener);
                    break;
                default:
                    Debug.LogError($"Unexpected SaveDataResult: {saveResult}");
                    break;
            }
        }
    }

    /// <summary>
    /// Yes retries the save with overwrite allowed and then drops the pending battery. No returns
    /// before that step, keeping it and selecting the whole name for retyping.
    /// </summary>
    private void OverwriteQueryListener(ModalDialog.Response response)
    {
        switch (response)
        {
            case ModalDialog.Response.Yes:
                ShowOverwriteAttemptResult(BatterySerialization.AddBattery(tempBatteryInfo, overwrite: true));
                break;
            case ModalDialog.Response.No:
                // Restart the typing
                batteryNameInputField.ActivateInputField();
                batteryNameInputField.Select();
                batteryNameInputField.selectionAnchorPosition = 0;
                batteryNameInputField.selectionFocusPosition = batteryNameInputField.text.Length;
                return;
            default:
                Debug.LogError($"Unrecognized Response: {response}");
                return;
        }
        tempBatteryInfo = null;
    }

    /// <summary>
    /// Shows the outcome of a save with overwrite allowed; None shows nothing.
    /// </summary>
    private void ShowOverwriteAttemptResult(SaveDataResult saveResult)
    {
        switch (saveResult)
        {
            case SaveDataResult.SavedNew:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Info, "Battery Saved",
                    $"Your battery has been successfully saved.");
                break;
            case SaveDataResult.Overwritten:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Info, "Battery Saved",
                    $"Your battery has been successfully overwritten.");
                break;
            case SaveDataResult.OverwriteLocked:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Info, "Invalid Name",
                    $"You cannot overwrite the battery named \"{batteryNameInputField.text.Trim()}\" because it is a Standard Battery.");
                break;
            case SaveDataResult.None:
                break;
            default:
                Debug.LogError($"Unrecognized SaveDataResult: {saveResult}");
                break;
        }
    }

    /// <summary>
    /// Builds a new non-standard BatteryInfo from the trimmed name and description, with a Clone of
    /// each stage in list order. Save and the unsaved-changes check both use it.
    /// </summary>
    private BatteryInfo SerializeCurrentBattery()
    {
        BatteryInfo currentBattery = new BatteryInfo(batteryNameInputField.text.Trim(),
            batteryDescriptionInputField.text.Trim(), standard: false);
        currentBattery.batteryStages.AddRange(batteryStageInfoList.Select(x => x.StageInfo.Clone()));

        return currentBattery;
    }

    #endregion

    #region Stage Clicks

    /// <summary>
    /// Runs only the last selected stage.
    /// </summary>
    private void TestButtonClicked()
    {
        menuManager.RunTestBatteryStage(lastSelectedStageInfo.StageInfo);
    }

    /// <summary>
    /// Routes the last selected stage to the matching editor. Local and shared assessments go to
    /// the assessment editors, and the other listed types reopen the add-stage panel with this
    /// wrapper.
    /// </summary>
    private void EditButtonClicked()
    {
        switch (lastSelectedStageInfo.StageType)
        {
            case BatteryStageType.LocalAssessment:
                menuManager.PushLocalAssessmentToEditor(lastSelectedStageInfo.StageInfo as LocalAssessmentStageInfo);
                break;
            case BatteryStageType.SharedAssessment:
                SharedAssessmentStageInfo sharedInfo = lastSelectedStageInfo.StageInfo as SharedAssessmentStageInfo;
                // A shared stage with no loaded Assessment is opened as a new AssessmentInfo that
                // carries only the stage's assessment name.
                if (sharedInfo.Assessment == null)
                {
                    AssessmentInfo load = new AssessmentInfo();
                    load.Name = sharedInfo.assessmentName;
                    menuManager.PushSharedAssessmentToEditor(load);
                }
                else
                {
                    menuManager.PushSharedAssessmentToEditor(sharedInfo.Assessment);
                }
                break;
            case BatteryStageType.SubBattery:
            case BatteryStageType.ConditionalSubBattery:
            case BatteryStageType.Break:
            case BatteryStageType.Input:
            case BatteryStageType.Survey:
            case BatteryStageType.Script:
            case BatteryStageType.Report:
            case BatteryStageType.Instructions:
            case BatteryStageType.Visualization:
            case BatteryStageType.MatrixReasoning:
            case BatteryStageType.DogsAndMonkeys:
                addSpecialPanelControl.LoadBatteryStageUIInfo(lastSelectedStageInfo);
                break;
            default:
                Debug.LogError($"Unexpected BatteryStageType: {lastSelectedStageInfo.StageType}");
                break;
        }
    }

    #endregion

    /// <summary>
    /// Leaves the editor, but first asks to save when HasUnsavedChanges reports that the current
    /// battery differs. Yes saves and stays in the editor; No leaves without saving.
    /// </summary>
    private void CancelButtonClicked()
    {
        BatteryInfo currentBattery = SerializeCurrentBattery();
        if (BatterySerialization.HasUnsavedChanges(currentBattery))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Unsaved Changes",
                "This battery appears to have unsaved changes.  Would you like to save before leaving the editor?",
                response =>
                {
                    switch (response)
                    {
                        case ModalDialog.Response.Yes:
                            SaveBattery();
                            break;
                        case ModalDialog.Response.No:
                            menuManager.PopWindowState();
                            break;
                        default:
                            throw new ArgumentException($"Unexpected response: {response}");
                    }
                });
        }
        else
        {
            menuManager.PopWindowState();
        }
    }
}
