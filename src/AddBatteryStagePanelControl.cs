/*
 * Runs the panel for adding a new battery stage or editing an existing one. A fixed list of edit
 * modes backs a type dropdown, and choosing an entry rebuilds the widget panel from that mode's
 * widgets. OpenAddSpecialPanel starts a new stage and resets every mode. LoadBatteryStageUIInfo
 * picks the mode whose EditorOfType matches the stage, fills it from the stage and locks the
 * dropdown. Submit either adds a new stage or writes the values back into the edited one,
 * depending on whether editingInfo is null.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using BGC.Mobile;


public class AddBatteryStagePanelControl : MonoBehaviour {
    [Header("Engine References")]
    [SerializeField]
    BatteryCustomizationUI batteryCustomizationUI = null;

    [Header("UI Elements")]
    [SerializeField]
    Button cancelButton;
    [SerializeField]
    Button submitButton;
    [SerializeField]
    GameObject addSpecialPanel;
    [SerializeField]
    GameObject widgetPanel;
    [SerializeField]
    Dropdown addSpecialTypeDropdown;

    private List<AddSpecialModeBase> modesList = null;

    /// <summary>
    /// Index into modesList of the mode whose widgets are shown; -1 until a mode is first selected.
    /// </summary>
    private int currentAddMode = -1;
    /// <summary>
    /// Forces the next SelectAddMode to rebuild the widgets even when the index has not changed.
    /// </summary>
    private bool widgetsDirty = true;

    /// <summary>
    /// Null means submit creates a new stage; otherwise submit updates this stage in place.
    /// </summary>
    private BatteryStageUIInfo editingInfo = null;

    private void Awake() {
        cancelButton.onClick.AddListener(CancelButtonPressed);
        submitButton.onClick.AddListener(SubmitButtonPressed);
        // LoadBatteryStageUIInfo also calls this, so the modes and dropdown options are built
        // once, whichever runs first.
        CheckInitialized();
    }

    void CheckInitialized() {
        if (modesList == null) {
            modesList = new List<AddSpecialModeBase> {
                new AddNewAssessmentMode(),
                new AddSharedAssessmentMode(),
                new AddClonedStageMode(),
                new AddSubBatteryMode(),
                new AddConditionalSubBatteryMode(),
                new AddInstructionsMode(),
                new AddSurveyMode(),
                new AddExpInputMode(),
                new AddScriptMode(),
                new AddBreakMode(),
                new AddReportMode(),
                new AddDogsMonkeysMode(),
                new AddUCMRTMode()
            };
            // Dropdown option i is the Name of modesList[i], so a dropdown index is also a
            // modesList index.
            addSpecialTypeDropdown.AddOptions(modesList.Select(x => x.Name).ToList());
            addSpecialTypeDropdown.onValueChanged.AddListener(SelectAddMode);
        }
    }

    void SelectAddMode(int index) {
        // Setting the dropdown value after SelectAddMode fires this listener again with the same
        // index, and this guard stops a second rebuild.
        if (currentAddMode == index && !widgetsDirty)
            return;
        currentAddMode = index;
        UIRefresh();
    }

    public void UIRefresh() {
        // Moving a child under WidgetPool.pool takes it off widgetPanel, so childCount falls by
        // one each pass until the panel is empty.
        while (widgetPanel.transform.childCount > 0) {
            widgetPanel.transform.GetChild(widgetPanel.transform.childCount - 1).SetParent(WidgetPool.pool);
        }
        modesList[currentAddMode].FillFrameWithWidgets(widgetPanel);
        widgetsDirty = false;
    }

    public void LoadBatteryStageUIInfo(BatteryStageUIInfo info) {
        CheckInitialized();
        editingInfo = info;

        // The first mode whose EditorOfType equals the stage's type is chosen; -1 means no mode
        // matched.
        int type = -1;
        for(int i = 0; i < modesList.Count; i++) {
            if (modesList[i].EditorOfType == info.StageType) {
                type = i;
                break;
            }
        }

        if (type == -1) {
            Debug.LogError($"No supported editor for BatteryStageType inappropriate: {info.StageType}");
            return;
        }

        addSpecialPanel.SetActive(true);

        modesList[type].LoadFromBatteryStageUIInfo(info);
        // Loading changes the widget values, so the rebuild must happen even if this mode is
        // already the one shown.
        widgetsDirty = true;

        SelectAddMode(type);
        addSpecialTypeDropdown.value = type;
        addSpecialTypeDropdown.RefreshShownValue();
        // Locked so the stage being edited cannot be switched to a different stage type.
        addSpecialTypeDropdown.interactable = false;
    }

    public void OpenAddSpecialPanel() {
        editingInfo = null;

        addSpecialPanel.SetActive(true);
        SelectAddMode(0);
        addSpecialTypeDropdown.value = 0;
        addSpecialTypeDropdown.RefreshShownValue();
        addSpecialTypeDropdown.interactable = true;

        // Modes are reset after the mode is selected, so values left over from earlier edits are
        // cleared before use.
        foreach(var mode in modesList) {
            mode.Reset();
        }
    }

    void CancelButtonPressed() {
        addSpecialPanel.SetActive(false);
        editingInfo = null;
    }

    void SubmitButtonPressed() {
        // Invalid values keep the panel open and hand the problem to the mode's MarkInvalidFields.
        if (modesList[currentAddMode].CurrentValuesValid()) {
            if (editingInfo == null) {//new addition
                var newInfo = modesList[currentAddMode].GetNewBatteryStageUIInfo();
                batteryCustomizationUI.AddUIInfo(newInfo);
                batteryCustomizationUI.ExternalHighlightStage(newInfo);
            } else {
                modesList[currentAddMode].UpdateBatteryStageUIInfo(editingInfo);
                // The stage was changed in place, so its shown name is refreshed to match.
                editingInfo.RefreshName();
            }
            addSpecialPanel.SetActive(false);
        } else {
            modesList[currentAddMode].MarkInvalidFields();
        }
    }
}
