/*
 * Fills a dropdown with the titles of an assessment's stimuli and calls a render callback with the
 * chosen index: first for index 0, then on each selection change. The list follows stimulus order,
 * so a selected index matches the stimulus at that position.
 */
using System.Collections.Generic;
using System.Linq;
using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Stimuli settings panel for the AssessmentMenu.
/// </summary>
public class AsssessmentStimuliSettingsPanel : AsssessmentSettingsPanel 
{
    #region Fields
    #region Prefab References
    [SerializeField]
    private Dropdown stimuliDropdown;

    #endregion
    #endregion
    #region Methods
    #region State Management
    public void PrepareDisplay(Stimuli.StimulusCollection stimCollection, UnityAction<int> renderCallback)
    {
        stimuliDropdown.ClearOptions();
        stimuliDropdown.AddOptions(stimCollection.Stimuli.Select(x => x.ItemTitle).ToList());
        stimuliDropdown.value = 0;
        stimuliDropdown.RefreshShownValue();

        // With no stimuli, the dropdown is disabled, shows a single None option, and no render
        // happens.
        if (stimCollection.Stimuli.Count == 0)
        {
            stimuliDropdown.enabled = false;
            stimuliDropdown.AddOptions(new List<string> { "None" });
        }
        else
        {
            stimuliDropdown.enabled = true;
            // Old listeners are removed first, so a repeated PrepareDisplay does not render twice
            // per change.
            stimuliDropdown.onValueChanged.RemoveAllListeners();
            stimuliDropdown.onValueChanged.AddListener(renderCallback);
            renderCallback(0);
        }
    }
    #endregion
    #region GUI Updates
    /// <inheritdoc/>
    public override void FocusAcquired()
    {}

    /// <inheritdoc/>
    public override void FocusLost()
    {}
    #endregion
    #endregion
}
