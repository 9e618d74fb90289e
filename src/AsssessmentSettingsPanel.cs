using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Stimuli;

/// <summary>
/// Settings panel for the AssessmentMenu.
/// </summary>
public class AsssessmentSettingsPanel : ModePanel 
{
    #region Fields
    #region Prefab References
    /// <summary>
    /// Widget Area.
    /// </summary>
    [SerializeField]
    private Transform widgetArea = null;

    public Transform WidgetArea { get { return widgetArea; } }
    #endregion
    #endregion
    #region Methods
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
