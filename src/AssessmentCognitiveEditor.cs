/*
 * Provides two stage editors for a battery: one builds a Likert-style survey question and one
 * configures a matrix reasoning stage. Each editor creates its widget containers once in the
 * constructor and hands their setting widgets to a parent frame in FillFrameWithWidgets. Values
 * then move between those widgets and a stage info object in three ways: GetNewBatteryStageUIInfo
 * builds a fresh stage info, UpdateBatteryStageUIInfo writes into an existing one, and
 * LoadFromBatteryStageUIInfo copies a stored stage back into the widgets. Reset returns every
 * widget to the constructor defaults, so one editor instance can be reused for the next stage.
 */
using UnityEngine;
using System;


/// <summary>
/// AssessmentEditor for the Survey kind of stages.
/// </summary>
public class AddSurveyMode : AddSpecialModeBase
{
    /// <summary>
    /// Text for the stage label. It starts as Survey and is copied into the label field of the
    /// stage info.
    /// </summary>
    private readonly AddSpecial.StringWidgetContainer stageLabel;
    private readonly AddSpecial.StringWidgetContainer windowTitle;
    private readonly AddSpecial.HeaderWidgetContainer questionHeader;
    /// <summary>
    /// Holds the question text the respondent sees. It is placed directly under the Question header
    /// widget.
    /// </summary>
    private readonly AddSpecial.InputWidgetContainer question;
    private readonly AddSpecial.StringWidgetContainer lowerBound;
    private readonly AddSpecial.StringWidgetContainer upperBound;
    /// <summary>
    /// Holds the output key. Every path that writes the key into a stage info trims surrounding
    /// whitespace, but loading assigns the stored key unchanged.
    /// </summary>
    private readonly AddSpecial.KeyWidgetContainer keyInput;

    /// <inheritdoc/>
    public override string Name { get { return "Likert Scale Question"; } }

    /// <inheritdoc/>
    public override BatteryStageType EditorOfType { get { return BatteryStageType.Survey; } }

    /// <summary>
    /// Sets up the editor
    /// </summary>
    public AddSurveyMode()
    {
        // These defaults must stay equal to the values in Reset, which returns this same instance
        // to a blank stage.
        stageLabel = new AddSpecial.StringWidgetContainer("Battery Stage Label", "Survey");
        windowTitle = new AddSpecial.StringWidgetContainer("Title", "Survey");
        questionHeader = new AddSpecial.HeaderWidgetContainer("Question");
        question = new AddSpecial.InputWidgetContainer("", 400);
        lowerBound = new AddSpecial.StringWidgetContainer("Low Description", "");
        upperBound = new AddSpecial.StringWidgetContainer("High Description", "");
        keyInput = new AddSpecial.KeyWidgetContainer("Output Key", "");
    }

    /// <inheritdoc/>
    public override void FillFrameWithWidgets(GameObject parent)
    {
        // Widgets are handed to the frame in this sequence, so the Question header is added just
        // before the input field it introduces.
        AddWidgetToFrame(parent, stageLabel.GetSettingWidget());
        AddWidgetToFrame(parent, windowTitle.GetSettingWidget());
        AddWidgetToFrame(parent, questionHeader.GetSettingWidget());
        AddWidgetToFrame(parent, question.GetSettingWidget());
        AddWidgetToFrame(parent, lowerBound.GetSettingWidget());
        AddWidgetToFrame(parent, upperBound.GetSettingWidget());
        AddWidgetToFrame(parent, keyInput.GetSettingWidget());
    }

    /// <inheritdoc/>
    public override bool CurrentValuesValid()
    {
        return true;
    }
    
    /// <inheritdoc/>
    public override void MarkInvalidFields()
    {
        Debug.LogError("Currently Unimplemented");
    }

    /// <inheritdoc/>
    public override BatteryStageUIInfo GetNewBatteryStageUIInfo()
    {
        // Builds a new stage info instead of changing an existing one. The output key is trimmed,
        // so " score " is stored as "score".
        return new BatteryStageUIInfo(new SurveyStageInfo(stageLabel.Text, windowTitle.Text, question.Text, lowerBound.Text, upperBound.Text, keyInput.Key.Trim()));
    }
    
    /// <inheritdoc/>
    public override void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        // The as cast yields null both when StageInfo belongs to another stage type and when it is
        // null. Both cases end in the exception below.
        SurveyStageInfo surveyInfo = info.StageInfo as SurveyStageInfo;

        if(surveyInfo == null)
        {
            throw new ArgumentException("Unable to cast SurveyStageInfo.  Probably wrong type.");
        }
        
        stageLabel.Text = surveyInfo.label;
        windowTitle.Text = surveyInfo.title;
        question.Text = surveyInfo.question;
        lowerBound.Text = surveyInfo.lowerBound;
        upperBound.Text = surveyInfo.upperBound;
        // The key is assigned untrimmed here; it is trimmed only when written back out.
        keyInput.Key = surveyInfo.outputKey;
    }
    
    /// <inheritdoc/>
    public override void UpdateBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        // Uses the same type check as loading. The stage info is changed in place, so anything
        // holding this info object sees the new values.
        SurveyStageInfo surveyInfo = info.StageInfo as SurveyStageInfo;

        if(surveyInfo == null)
        {
            throw new ArgumentException("Unable to cast SurveyStageInfo.  Probably wrong type.");
        }
        
        surveyInfo.label = stageLabel.Text;
        surveyInfo.title = windowTitle.Text;
        surveyInfo.question = question.Text;
        surveyInfo.lowerBound = lowerBound.Text;
        surveyInfo.upperBound = upperBound.Text;
        surveyInfo.outputKey = keyInput.Key.Trim();
    }

    /// <inheritdoc/>
    public override void Reset()
    {
        // Restores the constructor defaults: label and title go back to Survey, and the question,
        // both descriptions and the key become empty.
        stageLabel.Text = "Survey";   
        windowTitle.Text = "Survey";
        question.Text = "";
        lowerBound.Text = "";
        upperBound.Text = "";
        keyInput.Key = "";
    }
}

/// <summary>
/// AssessmentEditor for the Matrix Reasoning kind of stages.
/// </summary>
public class AddUCMRTMode : AddSpecialModeBase
{
	/// <summary>
	/// Label used to report battery output.
	/// </summary>
    private readonly AddSpecial.StringWidgetContainer assessmentLabel;

	/// <summary>
	/// Determines whether the tutorial is shown.
	/// </summary>
    private readonly AddSpecial.LTWidgetContainer showTutorial;
	
	/// <summary>
	/// Determines whether the end of the matrix reasoning stage should display the amount correct and incorrect
	/// </summary>
    private readonly AddSpecial.LTWidgetContainer showEndingScore;
	
	/// <summary>
	/// Index of the question form to use
	/// </summary>
    private readonly AddSpecial.IntWidgetContainer formNumber;
	
	/// <inheritdoc/>
    public override string Name { get { return "Cognitive: UCMRT"; } }
	
	/// <inheritdoc/>
    public override BatteryStageType EditorOfType { get { return BatteryStageType.MatrixReasoning; } }

    /// <summary>
    /// Sets up the editor
    /// </summary>
    public AddUCMRTMode()
    {
        // These defaults match Reset: label UCMRT, tutorial shown, ending score hidden, form 0.
        assessmentLabel = new AddSpecial.StringWidgetContainer("Assessment Label","UCMRT");
        showTutorial = new AddSpecial.LTWidgetContainer("Show Tutorial", true);
        showEndingScore = new AddSpecial.LTWidgetContainer("Show Ending Score", false);
        formNumber = new AddSpecial.IntWidgetContainer("Form Number", 0);
    }

    /// <inheritdoc/>
    public override void FillFrameWithWidgets(GameObject parent)
    {
        AddWidgetToFrame(parent, assessmentLabel.GetSettingWidget());
        AddWidgetToFrame(parent, showTutorial.GetSettingWidget());
        AddWidgetToFrame(parent, showEndingScore.GetSettingWidget());
        AddWidgetToFrame(parent, formNumber.GetSettingWidget());
    }

    /// <inheritdoc/>
    public override bool CurrentValuesValid()
    {
        // Only form numbers 0, 1 and 2 pass. For example, -1 or 3 makes this return false.
        if(formNumber.Value < 0 || formNumber.Value > 2)
        {
            return false;
        }

        return true;
    }
    
    /// <inheritdoc/>
    public override void MarkInvalidFields()
    {
         Debug.LogError("Currently Unimplemented");
    }

    /// <inheritdoc/>
    public override BatteryStageUIInfo GetNewBatteryStageUIInfo()
    {
        // Passes the label, both toggle states and the form number to a new stage info.
        // CurrentValuesValid is not consulted here, so an out-of-range form number is passed
        // through as is.
        return new BatteryStageUIInfo(new MatrixReasoningStageInfo(assessmentLabel.Text, showTutorial.Toggled, showEndingScore.Toggled, formNumber.Value));
    }
    
    /// <inheritdoc/>
    public override void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        // A null result covers both a different stage type and a missing StageInfo.
        MatrixReasoningStageInfo mrInfo = info.StageInfo as MatrixReasoningStageInfo;

        if(mrInfo == null)
        {
            throw new ArgumentException("Unable to cast MatrixReasoningStageInfo.  Probably wrong type.");
        }
        
        assessmentLabel.Text = mrInfo.assessmentLabel;
        showTutorial.Toggled = mrInfo.showTutorial;
        // The stage info stores the ending-score toggle under the name showScore.
        showEndingScore.Toggled = mrInfo.showScore;
        formNumber.Value = mrInfo.formNumber;
    }
    
    /// <inheritdoc/>
    public override void UpdateBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        // Writes the widget values into the existing info object in place rather than replacing
        // it.
        MatrixReasoningStageInfo mrInfo = info.StageInfo as MatrixReasoningStageInfo;

        if(mrInfo == null)
        {
            throw new ArgumentException("Unable to cast MatrixReasoningStageInfo.  Probably wrong type.");
        }
        
        mrInfo.assessmentLabel = assessmentLabel.Text;
        mrInfo.showTutorial = showTutorial.Toggled;
        mrInfo.showScore = showEndingScore.Toggled;
        mrInfo.formNumber = formNumber.Value;
    }

    /// <inheritdoc/>
    public override void Reset()
    {
        assessmentLabel.Text = "UCMRT";
        showTutorial.Toggled = true;
        showEndingScore.Toggled = false;
        formNumber.Value = 0;
    }
}
