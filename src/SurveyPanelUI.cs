using System.Linq;
using BGC.Scripting;
using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Battery stage that asks one question on a rating scale between two labelled ends.
/// </summary>
public class SurveyPanelUI : ModePanel
{
    [SerializeField]
    private MenuManager menuManager;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text questionText;
    [SerializeField]
    private Text lowerBoundText;
    [SerializeField]
    private Text upperBoundText;
    /// <summary>The points of the scale from the lower end to the upper; at most one is chosen.</summary>
    [SerializeField]
    private Toggle[] scaleToggles;
    [SerializeField]
    private Button submitButton;

    private string outputKey;
    private GlobalRuntimeContext context;

    private void Awake()
    {
        foreach (Toggle toggle in scaleToggles)
        {
            toggle.onValueChanged.AddListener(on => ScaleChanged(toggle, on));
        }
        submitButton.onClick.AddListener(SubmitPressed);
    }

    /// <summary>On Submit the chosen point, counted from 1 at the lower end, is stored under outputKey unless it is blank.</summary>
    public void StartSurvey(string title, string question, string lowerBound, string upperBound, string outputKey, GlobalRuntimeContext context)
    {
        this.outputKey = outputKey;
        this.context = context;
        titleText.text = title;
        questionText.text = question;
        lowerBoundText.text = lowerBound;
        upperBoundText.text = upperBound;

        foreach (Toggle toggle in scaleToggles)
        {
            toggle.isOn = false;
        }
        submitButton.interactable = false;
    }

    private void ScaleChanged(Toggle changed, bool on)
    {
        if (on)
        {
            foreach (Toggle toggle in scaleToggles.Where(x => x != changed))
            {
                toggle.isOn = false;
            }
        }
        submitButton.interactable = scaleToggles.Any(x => x.isOn);
    }

    private void SubmitPressed()
    {
        if (!string.IsNullOrWhiteSpace(outputKey))
        {
            context.SetVariable(outputKey, System.Array.FindIndex(scaleToggles, x => x.isOn) + 1);
        }
        menuManager.PopWindowState();
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
