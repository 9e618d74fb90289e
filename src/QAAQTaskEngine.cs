/*
 * Runs a four-interval, two-alternative listening task as a Unity panel: each trial plays an
 * opening cue, two alternatives (one of them the target, picked at random) and a closing cue, then
 * waits for the player to pick an alternative. BeginTask prepares the assessment, the sound
 * renderer and the algorithm handler, then requests the ITI state. Update polls the current state
 * every frame. It hands changes to HandleTaskTransition and HandleTrialTransition through
 * newTaskState and newTrialState, where MAX means no transition is pending. AltInput logs each
 * answer, feeds correctness to the algorithm and moves on to Feedback or ITI. When the algorithm
 * reports done at the end of an ITI, thresholds are logged and the panel returns to the menu.
 */
using System;
using System.Linq;
using LightJson;
using BGC.Audio;
using BGC.Users;
using BGC.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BGC.IO;
using BGC.Scripting;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using Stimuli;
using Stimuli.Algorithms;
using Stimuli.PreBuiltNoise;

/// <summary>
/// Holds two parallel button sets, classic and cartoon; BeginTask activates one container from the
/// task configuration, and the button properties below route calls to that set.
/// </summary>
public class QAAQTaskEngine : ModePanel
{
    [Header("Engine References")]
    [SerializeField] private MenuManager menuManager = null;
    [SerializeField] private BGCClipPlayer clipPlayer = null;

    [Header("Classic Task Buttons")]
    [SerializeField] private GameObject classicTaskButtonContainer = null;
	/// <summary>
	/// The four buttons match the four intervals in play order: opening cue, first alternative,
	/// second alternative, closing cue.
	/// </summary>
	[SerializeField] private PsuedoButton preCueButton = null;
    [SerializeField] private PsuedoButton alt1Button = null;
    [SerializeField] private PsuedoButton alt2Button = null;
    [SerializeField] private PsuedoButton postCueButton = null;

    [Header("Fun Task Buttons")]
    [SerializeField] private GameObject funTaskButtonContainer = null;
    [SerializeField] private PsuedoButton preCueFunButton = null;
    [SerializeField] private PsuedoButton alt1FunButton = null;
    [SerializeField] private PsuedoButton alt2FunButton = null;
    [SerializeField] private PsuedoButton postCueFunButton = null;

    [Header("Task Displays")]
    [SerializeField] private Text ParameterDisplay = null;
    [SerializeField] private Image funBackground = null;

    [Header("Control Elements")]
    [SerializeField] private Button quitButton = null;

    #region States TaskState TrialState

    /// <summary>
    /// MAX is not a real state; newTaskState holds it to mean that no transition is pending.
    /// </summary>
    public enum TaskState
    {
        Menu = 0x00,
        Trial = 0x01,
        Response = 0x02,
        Feedback = 0x03,
        ITI = 0x04,
        AwaitingStimulus = 0x05,
        MAX = 0x06
    }

    [Serializable]
    public enum TrialState
    {
        /// <summary>
        /// Values are consecutive in play order, so Update advances a trial by adding one: Cue1,
        /// pause, Alt1, pause, Alt2, pause, Cue2, then MAX, which ends the trial and requests
        /// Response.
        /// </summary>
        PreTrialFrame = 0x00,
        Cue1,
        Cue1Pause,
        Alt1,
        Alt1Pause,
        Alt2,
        Alt2Pause,
        Cue2,
        MAX
    }

    #endregion

    #region JSON_Data

    /// <summary>
    /// Values mirror the matching TrialState values, so HandleTrialTransition can cast a trial
    /// state to TaskChoice and compare it with targetTrial.
    /// </summary>
    public enum TaskChoice
    {
        Alt1 = (int)TrialState.Alt1,
        Alt2 = (int)TrialState.Alt2,
        None = (int)TrialState.MAX
    }
    
    private double fInterStimulusInterval = 0.25;
    private double fInterTrialInterval = 2.00;
    /// <summary>
    /// Epoch start times of each interval, set in HighlightTrialButton; they stay -1 until the
    /// first trial and are not reset between trials.
    /// </summary>
    private double a1time = -1.0;
    private double q1time = -1.0;
    private double q2time = -1.0;
    private double a2time = -1.0;
    private double taskStartTime = -1.0;
    private float feedbackDuration = -1.0f;
    private string assessmentName = "";
    /// <summary>
    /// Passed unchanged to stim.BuildSet every time an ITI begins.
    /// </summary>
    private readonly bool[] trialSet = new []{true, false, false, false};

    #endregion

    #region Switches status

    /// <summary>
    /// Set by ConfirmQuit; Update checks it before anything else, so the next frame forces the Menu
    /// transition, which clears it again.
    /// </summary>
    private bool     quitting;
    private bool     showParams;
    private bool     showFeedback;
    private bool     cartoonVersion;

    #endregion

    #region Internal_Objects

    private AssessmentInfo              assessment;
    private IIntervalTaskParameters     intervalTask;
    private StimulusCollectionRenderer  stim;

    private AlgorithmHandlerBase  algorithmHandler;
    private GlobalRuntimeContext  scriptContext;
    /// <summary>
    /// Indexed by HandleTrialTransition: 0 plays for the target alternative, 1 for the other
    /// alternative, 2 for the opening cue and 3 for the closing cue.
    /// </summary>
    private IBGCStream[]          stimuli;
    
    #endregion

    #region Task properties

    private int     trialNum;
    /// <summary>
    /// A single deadline shared by the ITI, the inter-stimulus pauses and the feedback display;
    /// only one of them is active at a time.
    /// </summary>
    private float   fStateTimer;
    TaskChoice      targetTrial;
    TaskState       taskState,     newTaskState;
    TrialState      trialState,    newTrialState;

    #endregion

    #region Button references

    /// <summary>
    /// Both sets get AltInput listeners in Start, so a click on whichever set is visible reaches
    /// the same handler.
    /// </summary>
    private PsuedoButton PreCueButton => cartoonVersion ? preCueFunButton : preCueButton;
    private PsuedoButton Alt1Button => cartoonVersion ? alt1FunButton : alt1Button;
    private PsuedoButton Alt2Button => cartoonVersion ? alt2FunButton : alt2Button;
    private PsuedoButton PostCueButton => cartoonVersion ? postCueFunButton : postCueButton;

    #endregion

    void Start()
    {
        taskState = TaskState.Menu;
        // Every pending marker starts at MAX, so Update does nothing until BeginTask requests the
        // ITI state.
        newTaskState  = TaskState.MAX;
        trialState    = TrialState.MAX;
        newTrialState = TrialState.MAX;
        targetTrial   = TaskChoice.None;
        trialNum = 0;
        
        quitButton.onClick.AddListener(QuitButtonPressed);
        // Only the alternative buttons get click handlers; the cue buttons never produce input.
        alt1Button.onClick += () => AltInput(TaskChoice.Alt1);
        alt2Button.onClick += () => AltInput(TaskChoice.Alt2);
        alt1FunButton.onClick += () => AltInput(TaskChoice.Alt1);
        alt2FunButton.onClick += () => AltInput(TaskChoice.Alt2);
    }
    void Update()
    {
        //Menu state handled in HandleTaskTransition().
        
        //What state are we rendering?
        if (quitting || newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
            return;
        }
        
        switch (taskState)
        {
        case TaskState.ITI:
            //Progress ITIs and advance until Thresholds determined.
            if (Time.time > fStateTimer)
            {
                //Check for end of assessment.
                if (algorithmHandler.IsDone())
                {
                    // The context is filled with the algorithm results before logging, saving, and
                    // leaving for the menu.
                    algorithmHandler.PopulateScriptContext(scriptContext);
                    
                    LogManager.LogAssessment(assessmentName, taskStartTime, algorithmHandler.GetThresholds());
                    PlayerData.Save();
                    newTaskState = TaskState.Menu;
                    ContinuousClipPlayer.Stop();
                }
                else if (stim.AllSoundsReady)
                {
                    newTaskState = TaskState.Trial;
                }
                else
                {
                    // Sounds still rendering: AwaitingStimulus polls each frame, so a trial never
                    // starts with a partial set.
                    newTaskState = TaskState.AwaitingStimulus;
                }
            }
            break;

        case TaskState.AwaitingStimulus:
            if (stim.AllSoundsReady)
            {
                newTaskState = TaskState.Trial;
            }
            break;

        case TaskState.Trial:
            // A trial moves at most one step per frame; PreTrialFrame reports done at once, so the
            // first Update in Trial moves straight to Cue1.
            if (CheckTrialStateStatus(trialState))
            {
                // Relies on consecutive enum values; from Cue2, adding one gives MAX, which ends
                // the trial.
                newTrialState = trialState + 1;
                HandleTrialTransition();
            }
            break;

        case TaskState.Feedback:
            //Progress feedback display time.
            if (Time.time > fStateTimer)
            {
                //Return to ITI.
                newTaskState = TaskState.ITI;
            }
            break;
        
        // Menu waits for BeginTask, and Response waits for AltInput; neither changes state here.
        case TaskState.Menu:
            break;
        
        case TaskState.Response:
            break;
        
        default:
            Debug.LogError($"Unexpected TaskState: {taskState}");
            break;
        }
        
        // Picks up transitions requested above in the same frame, including the Response request
        // made when a trial reaches MAX.
        if (newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
        }
    }
    void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit the current battery?",
            response =>
            {
                // Only Yes quits; No leaves the task running untouched.
                switch(response)
                {
                case ModalDialog.Response.Yes:
                    ConfirmQuit();
                    break;
                case ModalDialog.Response.No:
                    break;
                default:
                    Debug.LogError($"Unexpected ModalDialog.Response: {response}");
                    break;
                }
            });
    }
    void ConfirmQuit()
    {
        // Sound stops at once, while the state change waits for the next Update through the flag.
        clipPlayer.Stop();
        ContinuousClipPlayer.Stop();
        quitting = true;
    }
    /// <summary>
    /// Applies newTrialState: sound states start a clip, pause states start the inter-stimulus
    /// timer, and MAX ends the trial; the marker is then reset to MAX.
    /// </summary>
    public void HandleTrialTransition()
    {
        switch (newTrialState)
        {
        case TrialState.PreTrialFrame:
            Debug.LogError($"Invalid newTrialState: {newTrialState}");
            break;
        case TrialState.Cue1:
            HighlightTrialButton(newTrialState);
            clipPlayer.PlayStream(stimuli[2]);
            break;
        case TrialState.Cue2:
            HighlightTrialButton(newTrialState);
            clipPlayer.PlayStream(stimuli[3]);
            break;
        case TrialState.Alt1:
        case TrialState.Alt2:
            HighlightTrialButton(newTrialState);
            // Because TaskChoice mirrors TrialState, this cast tells whether this alternative is
            // the target; if it is, stimuli[0] plays, otherwise stimuli[1].
            clipPlayer.PlayStream((TaskChoice)newTrialState == targetTrial ? stimuli[0] : stimuli[1]);
            break;
        case TrialState.Cue1Pause:
        case TrialState.Alt1Pause:
        case TrialState.Alt2Pause:
            HighlightTrialButton(newTrialState);
            // CheckTrialStateStatus compares against this deadline; with the default 0.25 s, a
            // pause entered at time 10.0 ends after 10.25.
            fStateTimer = Time.time + (float)fInterStimulusInterval;
            break;
        
        case TrialState.MAX:
            // No button matches MAX, so every cue highlight is cleared before the Response
            // request.
            HighlightTrialButton(newTrialState);
            newTaskState = TaskState.Response;
            break;
            
        default:
            Debug.LogError($"Unexpected TrialState: {newTrialState}");
            break;
        }
        
        trialState    = newTrialState;
        newTrialState = TrialState.MAX;
    }
    public void HandleTaskTransition()
    {
        if (quitting)
        {
            // A quit forces the Menu branch whatever transition was pending.
            newTaskState = TaskState.Menu;
        }
        
        switch (newTaskState)
        {
        case TaskState.Menu:
            PreCueButton.BeginITI();
            Alt1Button.BeginITI();
            Alt2Button.BeginITI();
            PostCueButton.BeginITI();
            // The state is applied here because the return skips the shared tail; the
            // PopWindowState argument tells a quit apart from a finished assessment.
            taskState    = newTaskState;
            newTaskState = TaskState.MAX;
            if (quitting)
            {
                //Restore the state that called this panel.
                quitting = false;
                menuManager.PopWindowState(true);
            }
            else
            {
                //Restore the state that called this panel.
                menuManager.PopWindowState(false);
            }
            return;
        
        case TaskState.ITI:
            //Build the next sound.
            stim.BuildSet(trialSet);
            fInterStimulusInterval = intervalTask.InterStimulusInterval;
            fInterTrialInterval    = intervalTask.InterTrialInterval;
            fStateTimer            = Time.time + (float)fInterTrialInterval;
            PreCueButton.BeginITI();
            Alt1Button.BeginITI();
            Alt2Button.BeginITI();
            PostCueButton.BeginITI();
            if (showParams)
            {
                ParameterDisplay.text = assessment.GetControlledParameterDisplay();
            }
            break;
        
        case TaskState.Trial:
            // Takes the rendered clips, equalizes and centers them using the minimum stimulus
            // interval, and draws the target with about equal odds for each alternative.
            stimuli = stim.GetClips().EqualizeAndCenter(intervalTask.MinimumStimulusInterval).ToArray();
            targetTrial  = UnityEngine.Random.value > 0.5f ? TaskChoice.Alt1 : TaskChoice.Alt2;
            // PreTrialFrame makes the next Update advance straight to Cue1.
            trialState   = TrialState.PreTrialFrame;
            break;
        
        case TaskState.Response:
            // Only the two alternatives are put into response mode; the cue buttons are not.
            PreCueButton.BeginResponse(false);
            Alt1Button.BeginResponse(true);
            Alt2Button.BeginResponse(true);
            PostCueButton.BeginResponse(false);
            //Wait for Player input in AltInput().
            break;
        
        case TaskState.Feedback:
            break;
        case TaskState.AwaitingStimulus:
            break;
        default:
            Debug.LogError($"Unexpected TaskState: {newTaskState}");
            break;
        }
        
        taskState    = newTaskState;
        newTaskState = TaskState.MAX;
    }
    /// <summary>
    /// Reports whether the current trial step is finished: clip steps finish when playback stops,
    /// and pauses when the deadline passes; an unknown state logs an error and reports done.
    /// </summary>
    private bool CheckTrialStateStatus(TrialState state)
    {
        switch (state)
        {
            case TrialState.PreTrialFrame:
                return true;
            case TrialState.Cue1:
            case TrialState.Alt1:
            case TrialState.Alt2:
            case TrialState.Cue2:
                return !clipPlayer.IsPlaying;
            case TrialState.Cue1Pause:
            case TrialState.Alt1Pause:
            case TrialState.Alt2Pause:
                return Time.time > fStateTimer;
            default:
                Debug.LogError($"Unexpected TrialState: {state}");
                return true;
        }
    }
    /// <summary>
    /// Lights the button whose interval is starting and unlights the rest; pauses and MAX light
    /// none. Sound states also stamp their epoch start time.
    /// </summary>
    public void HighlightTrialButton(TrialState state)
    {
        if(
            state == TrialState.Cue1 ||
            state == TrialState.Cue1Pause ||
            state == TrialState.Alt1 ||
            state == TrialState.Alt1Pause ||
            state == TrialState.Alt2 ||
            state == TrialState.Alt2Pause ||
            state == TrialState.Cue2 ||
            state == TrialState.MAX
          )
        {
            PreCueButton.Cue(state == TrialState.Cue1);
            Alt1Button.Cue(state == TrialState.Alt1);
            Alt2Button.Cue(state == TrialState.Alt2);
            PostCueButton.Cue(state == TrialState.Cue2);
        }
        else
        {
            Debug.LogError($"Unexpected TrialState: {state}");
        }
        
        switch(state)
        {
        default:
            break;
            
        case TrialState.Cue1:
            q1time = Epoch.Time;
            break;

        case TrialState.Alt1:
            a1time = Epoch.Time;
            break;

        case TrialState.Alt2:
            a2time = Epoch.Time;
            break;

        case TrialState.Cue2:
            q2time = Epoch.Time;
            break;
        }
    }
    public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        this.scriptContext = scriptContext;
        // All later calls use the result of Clone, with its parameters set up from the given
        // script context.
        assessment = assessmentInfo.Clone();
        assessment.InitializeParameters(scriptContext);
        
        intervalTask = assessment.TaskConfiguration as IIntervalTaskParameters;
        // Wrong configuration type: after the dialog, the panel closes and no state is requested,
        // so Update stays idle.
        if(intervalTask == null)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Okay, "Unknown Failure", "QAAQTaskEngine received inappropriate Stimulus type.  Report to developer.",
                response =>
                {
                    menuManager.PopWindowState(false);
                });
            return;
        }

        stim                 = assessment.StimulusCollection.ConstructSound();
        algorithmHandler     = menuManager.StartAlgorithm(assessment, scriptContext, 0.5);
        if (algorithmHandler == null)
        {
            // No handler: newTaskState stays MAX, so the task never starts.
            return;
        }
        trialNum             = 0;
        taskStartTime        = Epoch.Time;
        assessmentName       = assessment.Name;
        
        if (string.IsNullOrEmpty(assessmentName))
        {
            // Fallback name from the stimulus titles; titles "Tone" and "Noise" give
            // "Custom_Tone_Noise".
            assessmentName = $"Custom_{string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle))}";
        }
        
        // Makes the name fit in a file name, with "CustomAssessment" as the fallback; the result
        // names the log file and later log entries.
        assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomAssessment");
        
        //Create LogFile
        LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType._4I2A, assessment, scriptContext.Serialize());
        
        //Interval data
        fInterStimulusInterval = intervalTask.InterStimulusInterval;
        // Read here as well as at each ITI, so the values are set before the first trial.
        fInterTrialInterval    = intervalTask.InterTrialInterval;

        //Assessment Data
        cartoonVersion         = intervalTask.AsCartoonVersion;
        // Also sets the feedback timer length in AltInput.
        feedbackDuration       = (float)intervalTask.FeedbackDuration;
        funBackground.gameObject.SetActive(cartoonVersion);
        funTaskButtonContainer.SetActive(cartoonVersion);
        classicTaskButtonContainer.SetActive(!cartoonVersion);

        //Application State
        newTaskState = TaskState.ITI;
        
        //Development features
        var testingFeatures = assessment.TestingFeatures;
        showParams = testingFeatures.GetDisplayParameters();
        showFeedback = testingFeatures.GetDisplayFeedback();
        ParameterDisplay.gameObject.SetActive(showParams);
        if (showParams)
        {
            ParameterDisplay.text = assessment.GetControlledParameterDisplay();
        }
        
        
        //Clear user interaction.
        PreCueButton.BeginITI();
        Alt1Button.BeginITI();
        Alt2Button.BeginITI();
        PostCueButton.BeginITI();
    }
    /// <summary>
    /// Handles a click on an alternative: logs the trial, submits the result and picks the next
    /// state.
    /// </summary>
    public void AltInput(TaskChoice choice)
    {
        clipPlayer.Stop();
        
        var isCorrect = choice == targetTrial;
        
        //Log Player behavior.
        int targetId;
        // The log records alternatives as 0 for Alt1 and 1 for Alt2.
        switch(targetTrial)
        {
        case TaskChoice.Alt1:
            targetId = 0;
            break;
        case TaskChoice.Alt2:
            targetId = 1;
            break;
        default:
            Debug.LogError($"Unexpected TaskChoice: {targetTrial}");
            targetId = 0;
            break;
        }
        
        int choiceId;
        switch(choice)
        {
        case TaskChoice.Alt1:
            choiceId = 0;
            break;
        case TaskChoice.Alt2:
            choiceId = 1;
            break;
        default:
            // -1 marks a choice that is neither alternative.
            choiceId = -1;
            break;
        }
        
        LogManager.LogIntervalTrial(
            trialNum,
            targetId,
            choiceId,
            isCorrect,
            new JsonArray { q1time, a1time, a2time, q2time },
            Epoch.Time,
            assessment.GetLoggedParameters());

        //Submit response for next trial.
        algorithmHandler.SubmitTrialResult(isCorrect);

        
        // With feedback shown, the chosen button shows correctness for feedbackDuration while the
        // other shows none; Update then returns to ITI when the timer passes.
        if (showFeedback)
        {
            //Feedback Display
            switch (choice)
            {
                case TaskChoice.Alt1:
                    Alt1Button.Feedback(isCorrect, feedbackDuration);
                    Alt2Button.NoFeedback();
                    break;
                case TaskChoice.Alt2:
                    Alt1Button.NoFeedback();
                    Alt2Button.Feedback(isCorrect, feedbackDuration);
                    break;
                default:
                    Debug.LogError($"Unrecognized TaskChoice: {choice}");
                    break;
            }
            fStateTimer  = Time.time + feedbackDuration;
            newTaskState = TaskState.Feedback;
            
        }
        else
        {
            //Return to ITI.
            newTaskState = TaskState.ITI;
        }

        // Incremented after logging, so the first logged trial is number 0.
        ++trialNum;
    }
    public override void FocusAcquired()
    {
    }

    /// <summary>
    /// Stops playback and drops all per-run objects; BeginTask must run again before the panel can
    /// drive another task.
    /// </summary>
    public override void FocusLost()
    {
        clipPlayer.Clear();
        ContinuousClipPlayer.Clear();
        stimuli          = null;
        stim             = null;
        assessment       = null;
        algorithmHandler = null;
        intervalTask     = null;
    }
}
