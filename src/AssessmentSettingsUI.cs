/*
 * Runs the assessment editor screen: it holds a working copy of an assessment, shows it across
 * four tabbed panels, and saves, exports, runs or visualizes that copy. A caller first loads an
 * assessment with LoadAssessmentInfo or LoadLocalAssessmentInfo; these set the working copy and
 * record whether it came from a local battery stage. FocusAcquired then clears every panel and
 * renders the General tab from that copy. Tab buttons route through SetPanelState, which switches
 * the shown panel and recolors every tab. Save and Done either compare and store the copy in the
 * local stage info or in the shared assessment store, with overwrite confirmation handled by
 * ModalDialogListener.
 */
using System;
using System.Linq;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using Theme;
using TabButtonState = Theme.Tabs.TabButtonState;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Serialization;

/// <summary>
/// Settings GUI for editing an assessment.
/// </summary>
public class AssessmentSettingsUI : ModePanel 
{
    /// <summary>
    /// GetButtonState compares these values by order. MAX marks the end of the real tabs and also
    /// serves as a value that matches no tab.
    /// </summary>
    public enum AssessmentSettingsPanel
    {
        General,
        Stimulus,
        Transforms,
        Algorithm,
        MAX
    }
    #region Fields 
    #region Engine Settings
    /// <summary>
    /// The panel manager performs the switch between the four settings panels. The menu manager
    /// handles running, visualizing and leaving the editor.
    /// </summary>
    [Header("Engine References")]
    [SerializeField]
    private ModePanelManager assessmentPanelManager;
    [SerializeField]
    private MenuManager menuManager;

    /// <summary>
    /// One panel per tab. The stimulus panel is the subtype that also owns the stimulus dropdown.
    /// </summary>
    [Header("Panels")]
    [SerializeField]
    private AsssessmentSettingsPanel generalSettingsPanel;
    [SerializeField]
    private AsssessmentStimuliSettingsPanel stimulusSettingsPanel;
    [SerializeField]
    private AsssessmentSettingsPanel transformsSettingsPanel;
    [SerializeField]
    private AsssessmentSettingsPanel algorithmSettingsPanel;
    #endregion
    #region Task Controls
    [Header("Assessment Tab Buttons")]
    [SerializeField]
    private Button generalSettingsButton;
    [SerializeField]
    private Button stimulusSettingsButton;
    [SerializeField]
    private Button transformsSettingsButton;
    [SerializeField]
    private Button algorithmSettingsButton;

    [Header("Assessment Modify Buttons")]
    [SerializeField]
    private Button saveButton;
    [SerializeField]
    private Button runButton;
    [SerializeField]
    private Button visualizeButton;
    [SerializeField]
    private Button cancelButton;
    [SerializeField]
    private Button exportButton;
    #endregion
    #region Task Settings
    /// <summary>
    /// Prefabs cloned by the factories handed to StimulusView in Awake.
    /// </summary>
    [Header("Prefabs")]
    [SerializeField]
    private GameObject propertyGroup;
    [SerializeField]
    private GameObject nestedPropertyGroup;
    [SerializeField]
    private GameObject flatPropertyGroup;
    [SerializeField]
    private GameObject nestedPropertyListItem;

    /// <summary>
    /// Working assessment that every tab renders and every save, run and visualize action uses. It
    /// stays null until one of the load methods is called.
    /// </summary>
    private AssessmentInfo tempAssessment;
    /// <summary>
    /// Set only when editing an assessment held by a local battery stage; null means the working
    /// copy belongs to the shared store. This choice decides whether export is shown, how unsaved
    /// changes are detected and where saving goes.
    /// </summary>
    private LocalAssessmentStageInfo localAssessmentInfo;
    /// <summary>
    /// Tab currently shown. GetButtonState reads it to mark the selected tab.
    /// </summary>
    private AssessmentSettingsPanel currentPanel;
    #endregion
    #endregion
    #region Unity Methods
    /// <summary>
    /// Initalization, grab components, etc.
    /// </summary>
    private void Awake()
    {
        // Hands StimulusView four factories that instantiate the prefabs. This must run before any
        // Visualize call made from the tab buttons or FocusAcquired.
        StimulusView.InitializeStimulusView(
            () => Instantiate(propertyGroup).GetComponent<PropertyGroupContainer>(),
            () => Instantiate(nestedPropertyGroup).GetComponent<PropertyGroupContainer>(),
            () => Instantiate(flatPropertyGroup).GetComponent<PropertyGroupContainer>(),
            () => Instantiate(nestedPropertyListItem).GetComponent<PropertyListItemContainer>());
            
        // MAX matches no tab, so no tab reports as Selected until SetPanelState runs.
        currentPanel = AssessmentSettingsPanel.MAX;
        generalSettingsButton.interactable = false;
        generalSettingsButton.onClick.AddListener(() => SetPanelState(AssessmentSettingsPanel.General));
        stimulusSettingsButton.onClick.AddListener(StimuliButtonPressed);
        // The transforms and algorithm tabs clear their widget area before rendering. Pressing the
        // same tab twice therefore rebuilds the view instead of adding a second copy.
        transformsSettingsButton.onClick.AddListener(() =>
        {
            ClearWidgetArea(transformsSettingsPanel.WidgetArea);
            SetPanelState(AssessmentSettingsPanel.Transforms);
            StimulusView.VisualizeTransforms(tempAssessment.StimulusCollection, transformsSettingsPanel.WidgetArea);
        });
        algorithmSettingsButton.onClick.AddListener(() =>
        {
            ClearWidgetArea(algorithmSettingsPanel.WidgetArea);
            SetPanelState(AssessmentSettingsPanel.Algorithm);
            StimulusView.VisualizeAlgorithm(tempAssessment.Algorithm, algorithmSettingsPanel.WidgetArea);
        });

        saveButton.onClick.AddListener(SaveAssessmentPressed);
        exportButton.onClick.AddListener(ExportAssessmentPressed);
        // Run and visualize both receive the working copy as it is now, whether or not it has been
        // saved.
        runButton.onClick.AddListener(() =>
        {
            menuManager.RunTestAssessment(GetCurrentAssessment());
        });
        cancelButton.onClick.AddListener(DonePressed);
        visualizeButton.onClick.AddListener(() => 
        {
            menuManager.VisualizeAssessment(GetCurrentAssessment());
        });
        tempAssessment = null;
    }


    #endregion
    #region Methods
    #region View Changes
    /// <summary>
    /// Sets the Panel State
    /// </summary>
    /// <param name="panel">Panel to change to</param>
    /// <param name="immediate">If true, the change will happen instantly, else the change will fade.</param>
    public void SetPanelState(AssessmentSettingsPanel panel, bool immediate = false)
    {
        // The current panel is set before the tab buttons are refreshed, because GetButtonState
        // reads it to pick the Selected tab.
        currentPanel = panel;
        if (immediate)
        {
            assessmentPanelManager.ImmediatePanelSet(GetModePanel(panel));
        }
        else
        {
            assessmentPanelManager.SetPanelActive(GetModePanel(panel), ShowPanelMode.Reveal);
        }

        // Refreshes all four tabs: the new panel's tab becomes Selected and non-interactable, and
        // the other three become Enabled.
        UpdateButtonState(generalSettingsButton, AssessmentSettingsPanel.General);
        UpdateButtonState(stimulusSettingsButton, AssessmentSettingsPanel.Stimulus);
        UpdateButtonState(transformsSettingsButton, AssessmentSettingsPanel.Transforms);
        UpdateButtonState(algorithmSettingsButton, AssessmentSettingsPanel.Algorithm);
    }
    
    /// <summary>
    /// Removes all child objects from the container
    /// </summary>
    /// <param name="container"></param>
    private void ClearWidgetArea(Transform container)
    {
        // Unity's Object.Destroy removes objects only after the current update loop. Destroyed
        // children therefore remain until then, alongside any widgets added in the same frame.
        foreach (Transform child in container)
        {
            GameObject.Destroy(child.gameObject);
        }
    }
    
    
    /// <inheritdoc/>
    public override void FocusAcquired()
    {
        // Every panel is emptied so widgets from an earlier assessment do not linger. Only the
        // General panel is drawn now; the others are drawn when their tab is pressed.
        ClearWidgetArea(generalSettingsPanel.WidgetArea);
        ClearWidgetArea(stimulusSettingsPanel.WidgetArea);
        ClearWidgetArea(transformsSettingsPanel.WidgetArea);
        ClearWidgetArea(algorithmSettingsPanel.WidgetArea);
        
        // Switches instantly instead of using the reveal transition when the editor gains focus.
        SetPanelState(AssessmentSettingsPanel.General, true);

        // Export is shown only for a local assessment, which matches ExportAssessmentPressed
        // refusing shared ones.
        exportButton.gameObject.SetActive(localAssessmentInfo != null);

        // Renders from tempAssessment, so a load method must have run before focus is gained.
        StimulusView.VisualizeTask(tempAssessment, generalSettingsPanel.WidgetArea);
    }

    /// <inheritdoc/>
    public override void FocusLost()
    {
        // Removes all rendered widgets when focus leaves. They are rebuilt from the working copy
        // on the next FocusAcquired.
        ClearWidgetArea(generalSettingsPanel.WidgetArea);
        ClearWidgetArea(stimulusSettingsPanel.WidgetArea);
        ClearWidgetArea(transformsSettingsPanel.WidgetArea);
        ClearWidgetArea(algorithmSettingsPanel.WidgetArea);
    }

    /// <summary>
    /// Update the state of a button
    /// </summary>
    /// <param name="button">Button to update</param>
    /// <param name="panel">Panel the button shows</param>
    private void UpdateButtonState(Button button, AssessmentSettingsPanel panel)
    {
        TabButtonState state = GetButtonState(panel);

        // First enable or disable the button
        switch (state)
        {
            // Selected and Disabled both keep the button visible but not clickable. Only Enabled
            // accepts clicks, and only Hidden removes the button from view.
            case TabButtonState.Enabled:
                {
                    button.gameObject.SetActive(true);
                    button.interactable = true;
                    break;
                }
            case TabButtonState.Selected:
            case TabButtonState.Disabled:
                {
                    button.gameObject.SetActive(true);
                    button.interactable = false;
                    break;
                }
            case TabButtonState.Hidden:
                {
                    button.gameObject.SetActive(false);
                    break;
                }
            default:
                {
                    Debug.LogError(string.Format("Unexpected TabButtonState: {0}", state));
                    break;
                }
        }

        // Then color it to match the state.
        button.GetComponent<Image>().color = Tabs.GetButtonColor(state);
        // The background image and the child text both take their colors from the Tabs theme for
        // the same state.
        button.GetComponentInChildren<Text>().color = Tabs.GetButtonTextColor(state);
    }

    /// <summary>
    /// Gets the button state of a button
    /// </summary>
    /// <param name="button">Panel of the button</param>
    /// <returns>button state</returns>
    private TabButtonState GetButtonState(AssessmentSettingsPanel button)
    {
        // The current panel is checked first. Any other real tab gives Enabled; a value outside
        // General to Algorithm is logged but still treated as Enabled. This method returns only
        // Selected or Enabled.
        if (button == currentPanel)
        {
            return TabButtonState.Selected;
        }
        else if (button >= AssessmentSettingsPanel.General && button < AssessmentSettingsPanel.MAX)
        {
            return TabButtonState.Enabled;
        }
        else
        {
            Debug.LogError(string.Format("Unexpected AssessmentSettingsPanel: {0}", button));
            return TabButtonState.Enabled;
        }
    }
    #endregion
    #region State Management
    /// <summary>
    /// Loads an assessment info.
    /// </summary>
    /// <param name="assessmentInfo"></param>
    public void LoadAssessmentInfo(AssessmentInfo assessmentInfo)
    {
        localAssessmentInfo = null;
        // Clears any local link first, so this assessment is treated as shared for saving, export
        // and change checks. The editor keeps the result of Clone() rather than the caller's
        // instance.
        tempAssessment = assessmentInfo.Clone();
    }

    /// <summary>
    /// Loads a local assessment info, serialized with a battery path.
    /// </summary>
    public void LoadLocalAssessmentInfo(LocalAssessmentStageInfo localAssessmentInfo)
    {
        this.localAssessmentInfo = localAssessmentInfo;
        // The working copy comes from Clone() of the stage's assessment. The stage info itself is
        // kept for the unsaved-changes comparison, saving and export.
        tempAssessment = localAssessmentInfo.Assessment.Clone();
    }

    /// <summary>
    /// Gets the current assessment.
    /// </summary>
    /// <returns></returns>
    public AssessmentInfo GetCurrentAssessment()
    {
        // Returns the working instance itself, so changes made through the returned object change
        // the editor's state.
        return tempAssessment;
    }
    
    /// <summary>
    /// Stimuli control panel button was pressed.
    /// </summary>
    private void StimuliButtonPressed()
    {
        // Shows the tab, then refills the dropdown. The callback clears the widget area before
        // drawing the chosen stimulus, so only one stimulus is shown at a time.
        SetPanelState(AssessmentSettingsPanel.Stimulus);
        stimulusSettingsPanel.PrepareDisplay(tempAssessment.StimulusCollection, index =>
        {
            ClearWidgetArea(stimulusSettingsPanel.WidgetArea);
            StimulusView.VisualizeStimulus(tempAssessment.StimulusCollection, index, stimulusSettingsPanel.WidgetArea);
        });
    }

    /// <summary>
    /// Done button was pressed.
    /// </summary>
    public void DonePressed()
    {
        // With nothing unsaved, the editor closes at once by popping the menu window state.
        if (!HasUnsavedChanges())
        {
            menuManager.PopWindowState();
            return;
        }

        // Give the user a warning about unsaved changes.
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.Confirm, "Unsaved Changes",
            "This assessment appears to have unsaved changes.  Would you like to save before leaving the editor?",
            response =>
            {
                switch (response)
                {
                    // Save
                    case ModalDialog.Response.Positive:
                    {
                        // After saving, the editor stays open; only the Negative answer closes it
                        // here.
                        SaveAssessmentPressed();
                        break;
                    }
                    // Leave without saving
                    case ModalDialog.Response.Negative:
                    {
                        menuManager.PopWindowState();
                        break;
                    }
                    default:
                    {
                        // Any response other than the two buttons throws from inside the dialog
                        // callback.
                        throw new ArgumentException(string.Format("Unexpected response: {0}", response));
                    }
                }
            });
    }

    /// <summary>
    /// Checks if there are unsaved changes in the current assessment.
    /// </summary>
    /// <returns></returns>
    private bool HasUnsavedChanges()
    {
        if (localAssessmentInfo != null)
        {
            // For a local assessment, the stored and working copies are serialized and compared as
            // text. Identical text means nothing is unsaved, and any textual difference counts as
            // a change.
            string localSerial = localAssessmentInfo.Assessment.Serialize().ToString(false);
            string tempSerial = tempAssessment.Serialize().ToString(false);
            return localSerial != tempSerial;
        }
        else
        {
            // Shared assessments are checked by the serialization store instead.
            return AssessmentSerialization.HasUnsavedChanges(tempAssessment);
        }
    }

    /// <summary>
    /// Save button was pressed.
    /// </summary>
    public void SaveAssessmentPressed()
    {
        if (localAssessmentInfo != null)
        {
            // Local edits go back to the stage info as a fresh Clone(), so later edits to the
            // working copy reach the stage only on the next save. The shared store is not touched
            // on this path.
            localAssessmentInfo.UpdateAssessment(tempAssessment.Clone());
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Alert, "Assessment Updated",
                "Your local assessment has been successfully updated.");
            return;
        }

        // On the shared path, the store's result picks the message. OverwriteQuery defers the
        // actual save to ModalDialogListener until the user confirms.
        SaveDataResult saveResult = AssessmentSerialization.AddSharedAssessment(tempAssessment);
        switch(saveResult)
        {
            case SaveDataResult.SavedNew:
            case SaveDataResult.Overwritten:
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Alert, "Assessment Saved", "Your assessment has been successfully saved.");
                    break;
                }
            case SaveDataResult.OverwriteLocked:
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Alert, "Invalid Name", "You cannot overwrite the Assessment named \"" + tempAssessment.Name + "\" because it is a locked default.");
                    break;
                }
            case SaveDataResult.OverwriteQuery:
                {
                    ModalDialog.ShowCustomSimpleModal("Overwrite Assessment?", "Are you sure you want to overwrite the Assessment named \"" + tempAssessment.Name + "\"?", "Overwrite", "Cancel", null, ModalDialogListener);
                    break;
                }
            default:
                {
                    Debug.LogError(string.Format("Unexpected SaveDataResult: {0}", saveResult));
                    break;
                }
        }
    }

    /// <summary>
    /// Export button was pressed.
    /// </summary>
    public void ExportAssessmentPressed()
    {
        // Export copies a local assessment into the shared store. Without a local link there is
        // nothing to export, so only an alert is shown.
        if (localAssessmentInfo == null)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Alert, "Assessment Export Error",
                "Assessment was already a shared Assessment.");
            return;
        }

        // The local stage info is left unchanged. Result handling matches SaveAssessmentPressed,
        // including the overwrite query.
        SaveDataResult saveResult = AssessmentSerialization.AddSharedAssessment(tempAssessment);
        switch (saveResult)
        {
            case SaveDataResult.SavedNew:
            case SaveDataResult.Overwritten:
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Alert, "Assessment Saved",
                        "Your assessment has been successfully saved.");
                    break;
                }
            case SaveDataResult.OverwriteLocked:
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Alert, "Invalid Name",
                        "You cannot overwrite the Assessment named \"" + tempAssessment.Name +
                        "\" because it is a locked default.");
                    break;
                }
            case SaveDataResult.OverwriteQuery:
                {
                    ModalDialog.ShowCustomSimpleModal(
                        "Overwrite Assessment?", "Are you sure you want to overwrite the Assessment named \"" + tempAssessment.Name + "\"?",
                        "Overwrite", "Cancel", null, ModalDialogListener);
                    break;
                }
            default:
                {
                    Debug.LogError(string.Format("Unexpected SaveDataResult: {0}", saveResult));
                    break;
                }
        }
    }
    #endregion
    #region Helpers

    /// <summary>
    /// Handles the Overwrite/Cancel dialog. Positive repeats the shared save with true as the
    /// second argument; Negative leaves the result at None, which the second switch ignores. Any
    /// result from the repeated save other than Overwritten, such as SavedNew, is logged as
    /// unexpected.
    /// </summary>
    private void ModalDialogListener(ModalDialog.Response response)
    {
        SaveDataResult saveResult = SaveDataResult.None;
        switch (response)
        {
            case ModalDialog.Response.Positive:
                {
                    saveResult = AssessmentSerialization.AddSharedAssessment(tempAssessment, true);
                    break;
                }
            case ModalDialog.Response.Negative:
                {
                    break;
                }
            default:
                {
                    Debug.LogError(string.Format("Unrecognized ModalDialog.Response: {0}", response));
                    break;
                }
        }

        switch (saveResult)
        {
            case SaveDataResult.Overwritten:
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Alert, "Assessment Saved", "Your assessment has been successfully overwritten.");
                    break;
                }
            case SaveDataResult.None:
            {
                //Do nothing.
                break;
            }
            default:
                {
                    Debug.LogError(string.Format("Unexpected SaveDataResult: {0}", saveResult));
                    break;
                }
        }
    }

    /// <summary>
    /// Gets the panel from an AssessmentSettingsPanel
    /// </summary>
    /// <param name="panel"></param>
    /// <returns></returns>
    private ModePanel GetModePanel(AssessmentSettingsPanel panel)
    {
        // Maps each tab value to its panel. MAX or any other value is logged and returns null,
        // which SetPanelState then passes to the panel manager.
        switch (panel)
        {
            case AssessmentSettingsPanel.General:
                {
                    return generalSettingsPanel;
                }
            case AssessmentSettingsPanel.Stimulus:
                {
                    return stimulusSettingsPanel;
                }
            case AssessmentSettingsPanel.Transforms:
                {
                    return transformsSettingsPanel;
                }
            case AssessmentSettingsPanel.Algorithm:
                {
                    return algorithmSettingsPanel;
                }
            default:
                {
                    Debug.LogError(string.Format("Unexpected AssessmentSettingsPanel: {0}", panel));
                    return null;
                }
        }
    }

    #endregion
    #endregion
}
