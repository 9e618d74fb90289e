/*
 * Runs a spatial release listening task on a colour-and-number response grid as a Unity panel.
 * BeginTask loads the assessment, builds the stimulus renderer and the adaptive algorithm, opens a
 * log file and requests the first state. Update polls each frame for the current state's exit
 * condition and writes the next state into newTaskState. HandleTaskTransition then runs that
 * state's entry actions and commits it. Button listeners only set flags (readyToGo,
 * taskButtonPressed, quitting), which Update reads on a later frame. Each grid response is scored,
 * logged and sent to the algorithm, and trials cycle through an inter-trial interval until the
 * algorithm reports it is done.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BGC.Audio;
using BGC.Scripting;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using BGC.Users;
using BGC.Utility;
using Stimuli;
using Stimuli.SpatialRelease;
using Stimuli.PreBuiltNoise;
using Stimuli.Algorithms;

/*******************************************************************
* A ModePanel for handling Spatial Release (CRM / Gridded Target)
* trials.
*******************************************************************/
public class SpatialReleaseEngine : ModePanel
{
    #region Constants
    /// <summary>
    /// MAX is not a playable state; it is the sentinel kept in newTaskState to mean no transition
    /// is pending, and the shown code never commits it to taskState.
    /// </summary>
    public enum TaskState
    {
        Menu,
        AwaitingStartSignal,
        AwaitingStimulus,
        AwaitingGoSignal,
        Stimulus,
        AwaitingResponse,
        ITI,
        MAX
    };
    #endregion

    #region Datastructures
    /// <summary>
    /// Wraps one colour's button array so it serializes in the inspector; a button's array position
    /// becomes its SelectionNumber through the cast in Awake.
    /// </summary>
    [Serializable]
    struct SRButtons
    {
        public Button[] buttons;

        public SRButtons(Button[] buttons)
        {
            this.buttons = buttons;
        }
    }
    #endregion

    /******************************************************************
    * Initialization & Termination
    ******************************************************************/
    #region Initialization & Termination
    /*------------------------------------------------------------------
     * Unity Functions
    ------------------------------------------------------------------*/
    #region Unity Functions
    /*-----------------------------------
     * Awake 
    -----------------------------------*/
    void Awake()
    {
        // Start idle in Menu with no pending transition, so Update does nothing until BeginTask
        // requests a state.
        taskState = TaskState.Menu;
        newTaskState = TaskState.MAX;
        trialNum = 0;

        quitButton.onClick.AddListener(QuitButtonPressed);
        goButton.onClick.AddListener(GoButtonPressed);
        // All four colour arrays are indexed using the blue array's length, so red, white and
        // green must each hold at least that many buttons.
        for (int index = 0; index < blueButtons.buttons.Length; ++index)
        {
            int buttonIndex = index;  // we need a copy of index in the lambda capture.

            // Each listener reports its colour and array index cast to SelectionNumber, so element
            // 0 reports the enum value 0.
            blueButtons.buttons[index].onClick.AddListener(
                () => SRButtonPressed(SelectionColor.Blue, (SelectionNumber)buttonIndex));

            redButtons.buttons[index].onClick.AddListener(
                () => SRButtonPressed(SelectionColor.Red, (SelectionNumber)buttonIndex));

            whiteButtons.buttons[index].onClick.AddListener(
                () => SRButtonPressed(SelectionColor.White, (SelectionNumber)buttonIndex));

            greenButtons.buttons[index].onClick.AddListener(
                () => SRButtonPressed(SelectionColor.Green, (SelectionNumber)buttonIndex));
        }
    }
    #endregion

    /*------------------------------------------------------------------
     * State Management
    ------------------------------------------------------------------*/
    #region State Management
    /*-----------------------------------
     * Update
     * Inspect and handle state transitions.
     * A state transition is considered to exist 
     * if the newTaskState is not MAXimum.
     *
    -----------------------------------*/
    void Update()
    {
        // A confirmed quit takes priority over all state logic: HandleTaskTransition forces Menu
        // from any state, including mid-stimulus.
        if (quitting || newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
            return;
        }

        //  Handle Non-Trivial Task State Logic.
        switch (taskState)
        {
            // The first trial needs both the Go press and a ready sound set, and it goes straight
            // to Stimulus because Go was already pressed.
            case TaskState.AwaitingStartSignal:
                if (readyToGo && stim.AllSoundsReady)
                {
                    stimulus = stim.GetClips().First();
                    newTaskState = TaskState.Stimulus;
                }
                    break;

            case TaskState.ITI:
                if (Time.time > fStateTimer)
                {
                    // Completion is checked before readiness: when the algorithm is done, its
                    // results go into the script context, thresholds are logged and player data
                    // saved before returning to the menu.
                    if (algorithmHandler.IsDone())
                    {
                        algorithmHandler.PopulateScriptContext(scriptContext);
                        LogManager.LogAssessment(assessmentName, taskStartTime, algorithmHandler.GetThresholds());
                        PlayerData.Save();
                        newTaskState = TaskState.Menu;
                        ContinuousClipPlayer.Stop();
                    }
                    else if (stim.AllSoundsReady)
                    {
                        stimulus = stim.GetClips().First();
                        newTaskState = TaskState.AwaitingGoSignal;
                    }
                    else
                    {
                        newTaskState = TaskState.AwaitingStimulus;
                    }
                }
                    break;

            case TaskState.AwaitingStimulus:
                if (stim.AllSoundsReady)
                {
                    stimulus = stim.GetClips().First();
                    newTaskState = TaskState.AwaitingGoSignal;
                }
                    break;

            case TaskState.AwaitingGoSignal:
                if (readyToGo)
                {
                    newTaskState = TaskState.Stimulus;
                }
                    break;

            case TaskState.Stimulus:
                // A response during playback, which is only possible when buttons were enabled at
                // stimulus start, ends the trial at once; otherwise the end of playback opens the
                // response window.
                if (taskButtonPressed)
                {
                    newTaskState = TaskState.ITI;
                }
                else if (!clipPlayer.IsPlaying)
                {
                    newTaskState = TaskState.AwaitingResponse;
                }
                    break;

            case TaskState.AwaitingResponse:
                if (taskButtonPressed)
                {
                    newTaskState = TaskState.ITI;
                }
                    break;

            case TaskState.Menu:
                    break;

            default:
                Debug.LogError(string.Format("Unexpected TaskState: {0}", taskState));
                    break;
        }

        //  Handle State Transitions, if any
        if (newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
        }
    }

    /// <summary>
    /// Runs the entry actions for newTaskState, then commits it to taskState and resets
    /// newTaskState to MAX. The Menu case commits and returns early.
    /// </summary>
    public void HandleTaskTransition()
    {
        /*
        Check whether we're trying to quit before handling the transition.
        */
        if (quitting)
        {
            // Quitting overrides any pending target state.
            newTaskState = TaskState.Menu;
        }

        switch (newTaskState)
        {
            case TaskState.Menu:
                taskState = newTaskState;
                newTaskState = TaskState.MAX;
                // The quitting flag is cleared here, and the window pop is told whether it came
                // from a quit (true) or a normal finish (false).
                if (quitting)
                {
                    quitting = false;
                    menuManager.PopWindowState(true);
                }
                else
                {
                    menuManager.PopWindowState(false);
                }
                    return;

            case TaskState.AwaitingStartSignal:
                // Clearing readyToGo first means an earlier Go press cannot start the new run.
                readyToGo = false;
                goButton.gameObject.SetActive(true);
                goButton.interactable = true;
                    break;

            case TaskState.ITI:
                // The next trial's sounds are built on entering ITI so they can get ready during
                // the interval. For example, Time.time 10.0 with an interval of 1.5 sets a
                // deadline of 11.5.
                stim.BuildSet(trialSet);
                fStateTimer = Time.time + (float) fInterTrialInterval;
                if (showParams)
                {
                    parameterDisplay.text = assessment.GetControlledParameterDisplay();
                }
                    break;

            case TaskState.AwaitingGoSignal:
                feedbackText.gameObject.SetActive(false);
                // With autoprogress, readyToGo is already true, so Update moves to Stimulus on the
                // next frame without a Go press.
                readyToGo = autoprogress;
                goButton.interactable = true;
                    break;

            case TaskState.Stimulus:
                // The presentation timestamp is paired with the response timestamp in the trial
                // log, and taskButtonPressed is cleared so the previous trial's press cannot end
                // this one.
                presentationTime = Epoch.Time;
                taskButtonPressed = false;
                // Interruptable tasks enable the grid when playback starts; otherwise the grid
                // stays disabled until AwaitingResponse.
                if (interruptable)
                {
                    SetTaskButtonsInteractable(true);
                }
                clipPlayer.PlayStream(stimulus);
                    break;

            case TaskState.AwaitingResponse:
                if (!interruptable)
                {
                    SetTaskButtonsInteractable(true);
                }
                    break;

            case TaskState.AwaitingStimulus:
                    break;

            default:
                Debug.LogError(string.Format("Unexpected TaskState: {0}", newTaskState));
                    break;
        }
        taskState = newTaskState;
        newTaskState = TaskState.MAX;
    }
    #endregion
    

    /*------------------------------------------------------------------
    * Task Interaction
    ------------------------------------------------------------------*/
    #region Task Interaction
    /*-----------------------------------
     * BeginTask
    -----------------------------------*/
    public async void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        this.scriptContext = scriptContext;
        // Parameters are initialized on the clone returned by Clone rather than on the passed-in
        // assessmentInfo.
        assessment = assessmentInfo.Clone();
        assessment.InitializeParameters(scriptContext);

        await SpatialReleaseLibrary.WaitForLoaded();

        CRMGridTask = assessment.TaskConfiguration as Stimuli.ICRMGridTask;
        // Any task configuration that is not an ICRMGridTask shows a warning and pops the window
        // without starting.
        if (CRMGridTask == null)
        {
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.Warning,
                "Unknown Failure",
                "SpatialReleaseGenerator received inappropriate Stimulus type.  Report to developer.",
                _ => menuManager.PopWindowState(false)
                );
            return;
        }

        stim = assessment.StimulusCollection.ConstructSound(1);
        spatialReleaeStim = stim.GetSRRenderer();

        algorithmHandler = menuManager.StartAlgorithm(assessment, scriptContext, 0.03125);
        // A null handler returns with no state requested, so the panel stays in Menu.
        if (algorithmHandler == null)
        {
            return;
        }

        trialNum = 0;
        taskStartTime = Epoch.Time;
        assessmentName = assessment.Name;
        // An unnamed assessment is named from its stimulus titles, so titles "A" and "B" give
        // "Custom_A_B". That name is then sanitized, with "CustomAssessment" as the fallback.
        if (string.IsNullOrEmpty(assessmentName))
        {
            assessmentName = "Custom_" + string.Join(
                "_", 
                assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
        }
        assessmentName = BGC.IO.FilePath.SanitizeForFilename(assessmentName, ' ', "CustomAssessment");
        LogManager.CreateNewAssessmentLogFile(
            assessmentName,
            TaskType.CRMGrid,
            assessment,
            scriptContext.Serialize());

        fInterTrialInterval = CRMGridTask.InterTrialInterval;
        // Update acts on this request only after the rest of this method has run, so the fields
        // set below are in place before the first state runs.
        newTaskState         = TaskState.AwaitingStartSignal;
        showParams           = assessment.TestingFeatures.GetDisplayParameters();
        showFeedback         = assessment.TestingFeatures.GetDisplayFeedback();
        parameterDisplay.gameObject.SetActive(showParams);
        if (showParams)
        {
            parameterDisplay.text = assessment.GetControlledParameterDisplay();
        }
        interruptable        = CRMGridTask.Interruptable;
        autoprogress         = CRMGridTask.AutoAdvance;
        feedbackText.gameObject.SetActive(false);
        // The grid stays disabled until a stimulus or response window enables it. The first set is
        // built now, and AwaitingStartSignal waits for its AllSoundsReady.
        SetTaskButtonsInteractable(false);
        stim.BuildSet(trialSet);
    }
    #endregion


    /*------------------------------------------------------------------
    * Private/Helper Functions
    ------------------------------------------------------------------*/
    #region Private/Helper Functions
    /*-----------------------------------
     * Quit-Related Functions
    -----------------------------------*/
    #region Quit-Related Functions
    /*------------------------------------------------------------
     * QuitButtonPressed
    ------------------------------------------------------------*/
    private void QuitButtonPressed()
    {
        // Quitting only takes effect after the user confirms. Cancel does nothing, and any other
        // response is logged as an error.
        ModalDialog.ShowSimpleModal(
            ModalDialog.Mode.Confirm,
            "Confirm Quit",
            "Are you sure you want to quit the current battery?",
            response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Confirm:
                        ConfirmQuit();
                        break;

                    case ModalDialog.Response.Cancel:
                        break;

                    default:
                        Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                        break;
                }
            }
        );
    }

    /*------------------------------------------------------------
     * ConfirmQuit
    ------------------------------------------------------------*/
    private void ConfirmQuit()
    {
        // Audio stops at once, but leaving the panel happens on the next Update, which sees
        // quitting and forces Menu.
        clipPlayer.Stop(false);
        ContinuousClipPlayer.Stop();
        quitting = true;
    }
    #endregion


    /*------------------------------------------------------------------
     * GoButtonPressed
    ------------------------------------------------------------------*/
    private void GoButtonPressed()
    {
        goButton.interactable = false;
        // Go stays visible only in manual mode; with autoprogress it is hidden because later
        // trials start without it.
        goButton.gameObject.SetActive(!autoprogress);
        // Read by Update in AwaitingStartSignal and AwaitingGoSignal; HandleTaskTransition resets
        // it on entry to those states.
        readyToGo = true;
    }

    /*------------------------------------------------------------------
     * SetTaskButtonsInteractable
    ------------------------------------------------------------------*/
    private void SetTaskButtonsInteractable(bool interactable)
    {
        // Enables or disables all four colours together, one index at a time, using the blue
        // array's length as the bound.
        for (int i = 0; i < blueButtons.buttons.Length; ++i)
        {
            blueButtons.buttons[i].interactable  = interactable;
            redButtons.buttons[i].interactable   = interactable;
            whiteButtons.buttons[i].interactable = interactable;
            greenButtons.buttons[i].interactable = interactable;
        }
    }

    /*------------------------------------------------------------------
     * SRButtonPressed
    ------------------------------------------------------------------*/
    private void SRButtonPressed(SelectionColor color, SelectionNumber number)
    {
        // Scores the response against the renderer's current target. The trial is logged with the
        // target, the response and both timestamps before trialNum is incremented, so the first
        // trial is logged as 0.
        bool correctResponse = spatialReleaeStim.VerifyTarget(color, number);

        LogManager.LogSRTrial(
            trialNum,
            spatialReleaeStim.GetTargetColor(),
            spatialReleaeStim.GetTargetNumber(),
            color,
            number,
            correctResponse,
            presentationTime,
            Epoch.Time,
            assessment.GetLoggedParameters());
                         
        if (showFeedback)
        {
            feedbackText.gameObject.SetActive(true);
            if (correctResponse)
            {
                feedbackText.text = "Correct";
            }
            else
            {
                feedbackText.text = "Incorrect";
            }
        }

        // Stops playback that an interruptable response cut short.
        clipPlayer.Stop(false);
        
        // The algorithm receives each result before the next ITI, which is when IsDone decides
        // whether another trial follows.
        algorithmHandler.SubmitTrialResult(correctResponse);

        ++trialNum;

        // Disabling the grid blocks a second press on the same trial; the flag lets Update leave
        // Stimulus or AwaitingResponse for ITI.
        SetTaskButtonsInteractable(false);
        taskButtonPressed = true;
    }
    #endregion
    #endregion

    /******************************************************************
     * Public/API Functions
     ******************************************************************/
    #region Public/API Functions
    /*-----------------------------------
     * FocusAcquired
    -----------------------------------*/
    public override void FocusAcquired() {}


    /*-----------------------------------
     * FocusLost
    -----------------------------------*/
    public override void FocusLost()
    {
        // Clears the players and drops the run's references, so BeginTask must run again before
        // another task.
        clipPlayer.Clear();
        ContinuousClipPlayer.Clear();
        stimulus             = null;
        stim                 = null;
        assessment           = null;
        algorithmHandler     = null;
        CRMGridTask          = null;
    }
    #endregion

    /******************************************************************
     * Inspector - Exposed Members
     ******************************************************************/
    #region Inspector - Exposed Members
    [Header("Engine References")]
    [SerializeField]
    private MenuManager menuManager;

    [SerializeField]
    private BGCClipPlayer clipPlayer;

    [Header("Task Buttons")]
    [SerializeField]
    private SRButtons blueButtons;

    [SerializeField]
    private SRButtons redButtons;

    [SerializeField]
    private SRButtons whiteButtons;

    [SerializeField]
    private SRButtons greenButtons;

    [Header("Task Displays")]
    [SerializeField]
    private Text parameterDisplay;

    [SerializeField]
    private Text feedbackText;

    [Header("Control Elements")]
    [SerializeField]
    private Button quitButton;

    [SerializeField]
    private Button goButton;
    #endregion


    /******************************************************************
    * Private Members
    ******************************************************************/
    #region Private Members
    // Task State Data
    private double fInterTrialInterval      = 1d;  // seconds
    /// <summary>
    /// -1 marks a timestamp that has not yet been set; taskStartTime is set in BeginTask and
    /// presentationTime on each Stimulus entry.
    /// </summary>
    private double taskStartTime            = -1d;
    private double presentationTime         = -1d;
    private string assessmentName           = "";
    private bool   quitting                 = false;
    private bool   readyToGo                = false;  // Have we recieved the Start Signal to begin?
    /// <summary>
    /// Set by SRButtonPressed and cleared on each Stimulus entry.
    /// </summary>
    private bool   taskButtonPressed        = false;
    private bool   showParams               = false;
    private bool   showFeedback             = false;
    private bool   interruptable            = false;
    private bool   autoprogress             = false;
    private AssessmentInfo assessment       = null;
    private ICRMGridTask CRMGridTask       = null;
    private StimulusCollectionRenderer stim = null;
    private SpatialReleaseRenderer spatialReleaeStim = null;
    private AlgorithmHandlerBase algorithmHandler = null;
    private GlobalRuntimeContext scriptContext = null;
    private IBGCStream stimulus             = null;
    /// <summary>
    /// Passed unchanged to every BuildSet call.
    /// </summary>
    private bool[]     trialSet             = { true };

    // Task Logic Data
    private TaskState taskState;
    private TaskState newTaskState;
    /// <summary>
    /// Absolute Time.time deadline for the end of the ITI, set on ITI entry.
    /// </summary>
    private float fStateTimer       = 0f;  // seconds
    /// <summary>
    /// Number of responses in this run, reset by BeginTask and used as the logged trial number.
    /// </summary>
    private int trialNum;
    #endregion
}
