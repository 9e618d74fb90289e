/*
 * Runs one dichotic sentence assessment as a state machine that Unity steps once per frame.
 * BeginTask prepares the stimulus renderer, the adaptive algorithm handler and the log file, then
 * queues a move to the inter-trial interval. From there, Update polls timers, stimulus readiness
 * and clip playback, and records the next state in newTaskState; HandleTaskTransition then applies
 * it with its entry actions. Each trial builds and plays one stimulus and then waits for two
 * button presses, which ResponseClicked scores, logs and submits to the algorithm. When the
 * algorithm reports it is done, or the user confirms a quit, the engine returns to Menu and pops
 * its window.
 */
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.IO;
using BGC.Scripting;
using BGC.Utility;
using Stimuli;
using Stimuli.Algorithms;
using Stimuli.DichoticSentences;
using Stimuli.PreBuiltNoise;
using UnityEngine;
using UnityEngine.UI;
using BGC.UI.Dialogs;
using BGC.UI.Panels;

public class DichoticSentencesTaskEngine : ModePanel
{
    [Header("Engine References")]
    [SerializeField]
    private MenuManager  menuManager;
    [SerializeField]
    private BGCClipPlayer clipPlayer;

    [Header("Task Displays")]
    [SerializeField]
    private Text ParameterDisplay = null;
    [SerializeField]
    private Text feedbackText = null;

    [Header("Control Elements")]
    [SerializeField]
    private Button[] taskButtons;
    [SerializeField]
    private Button quitButton;

    /// <summary>
    /// Set by ConfirmQuit. While it is true, the next Update forces the Menu transition whatever
    /// the current state is, and the Menu case clears it again.
    /// </summary>
    private bool quitting;

    private bool showParams, showFeedback;

    /// <summary>
    /// Wait in seconds between trials. It is overwritten from the task configuration in BeginTask
    /// and again on each entry to ITI.
    /// </summary>
    private double interTrialInterval = 2.0;
    /// <summary>
    /// Epoch time when BeginTask finished setup; it is passed to the assessment log when the
    /// algorithm finishes.
    /// </summary>
    private double taskStartTime = -1;
    /// <summary>
    /// Epoch time of the current stimulus onset, logged with each trial's response times.
    /// </summary>
    private double presentationTime = -1;
    /// <summary>
    /// Seconds the Correct/Incorrect text stays visible; ResponseClicked adds it to Time.time.
    /// </summary>
    private float feedbackDuration = -1.0f;

    private string assessmentName = "";
    
    private AssessmentInfo assessment;
    private ISentenceTaskParameters sentenceTask;
    private StimulusCollectionRenderer stim;
    private DichoticSentencesRenderer dichoticSentencesStim;
    private AlgorithmHandlerBase algorithmHandler;
    private GlobalRuntimeContext scriptContext;

    private IBGCStream stimulus;
    /// <summary>
    /// A single true entry, so each BuildSet call builds exactly one stimulus, slot 0, as a target.
    /// </summary>
    private readonly bool[] trialSet = new bool[]{ true };
    private int trialNum;
    /// <summary>
    /// Button indices chosen in the current trial, in click order, with matching epoch times in
    /// taskResponseTimes. A trial ends when two entries have been collected.
    /// </summary>
    private readonly List<int> taskResponses = new List<int>(2);
    private readonly List<double> taskResponseTimes = new List<double>(2);

    /// <summary>
    /// MAX is not a real state: newTaskState holds it to mean that no transition is pending.
    /// </summary>
    public enum TaskState
    {
        Menu,
        Stimulus,
        AwaitingResponse,
        Feedback,
        ITI,
        AwaitingStimulus,
        MAX
    }
    private TaskState taskState;
    private TaskState newTaskState;
    /// <summary>
    /// Time.time deadline used by the ITI and Feedback states.
    /// </summary>
    private float stateTimer;

    private void Awake()
    {
        taskState = TaskState.Menu;
        newTaskState = TaskState.MAX;
        trialNum = 0;

        quitButton.onClick.AddListener(QuitButtonPressed);

        for (int ind = 0; ind < taskButtons.Length; ind++)
        {
            // Copied on each iteration because the for-loop variable is shared by all closures.
            // Capturing ind directly would hand every button the final value, taskButtons.Length.
            int buttonIndex = ind;
            taskButtons[ind].onClick.AddListener(() => ResponseClicked(buttonIndex));
        }
    }

    private void Update()
    {
        // A confirmed quit overrides any pending transition; HandleTaskTransition turns it into
        // Menu.
        if (quitting)
        {
            HandleTaskTransition();
            return;
        } 
        else if (newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
            return;
        }

        switch (taskState)
        {
            // The next stimulus started building on entry to ITI. Once the interval elapses, the
            // trial starts or waits for the build. If the algorithm has finished instead, the
            // thresholds go to the script context and the log, player data is saved and the task
            // returns to Menu.
            case TaskState.ITI:
                if (Time.time > stateTimer)
                {
                    if (algorithmHandler.IsDone())
                    {
                        algorithmHandler.PopulateScriptContext(scriptContext);
                        LogManager.LogAssessment(assessmentName, taskStartTime, algorithmHandler.GetThresholds());
                        BGC.Users.PlayerData.Save();
                        newTaskState = TaskState.Menu;
                        ContinuousClipPlayer.Stop();
                    }
                    else
                    {
                        if (stim.AllSoundsReady)
                        {
                            newTaskState = TaskState.Stimulus;
                        }
                        else
                        {
                            newTaskState = TaskState.AwaitingStimulus;
                        }
                    }
                }

                break;
            case TaskState.AwaitingStimulus:
                if (stim.AllSoundsReady)
                {
                    newTaskState = TaskState.Stimulus;
                }

                break;
            // Playback ending, or being stopped, opens the response buttons.
            case TaskState.Stimulus:
                if (!clipPlayer.IsPlaying)
                {
                    newTaskState = TaskState.AwaitingResponse;
                }

                break;
            case TaskState.AwaitingResponse:
                if (taskResponses.Count == 2)
                {
                    newTaskState = TaskState.ITI;
                }

                break;
            // Hides the feedback text once feedbackDuration has passed.
            case TaskState.Feedback:
                if (Time.time > stateTimer)
                {
                    feedbackText.gameObject.SetActive(false);
                    newTaskState = TaskState.ITI;
                }

                break;
            case TaskState.Menu:
                break;
            default:
                Debug.LogError($"Unexpected TaskState: {taskState}");
                break;
        }

        // Applying the transition in the same frame lets entry actions, such as building or
        // playing the stimulus, run without a one-frame delay.
        if (newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
        }
    }

    private void QuitButtonPressed()
    {
        // Only a Yes answer ends the task; No leaves the running state untouched.
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo,
                                    "Confirm Quit",
                                    "Are you sure you want to quit the current battery?",
                                    response =>
                                    {
                                        switch (response)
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

    /// <summary>
    /// Stops both players at once, but the state change itself waits for the next Update, through
    /// the quitting flag.
    /// </summary>
    private void ConfirmQuit()
    {
        clipPlayer.Stop(false);
        ContinuousClipPlayer.Stop();

        quitting = true;
    }

    /// <summary>
    /// Runs the entry actions for newTaskState, then makes it the current state and resets
    /// newTaskState to MAX. Update calls it either in the frame a change was requested or at the
    /// start of the next one.
    /// </summary>
    public void HandleTaskTransition()
    {
        if (quitting)
        {
            newTaskState = TaskState.Menu;
        }

        switch (newTaskState)
        {
            // Menu does its own bookkeeping and returns early, so the shared tail below is
            // skipped. PopWindowState is told whether the exit came from a quit.
            case TaskState.Menu:
                foreach(Button button in taskButtons)
                {
                    button.interactable = false;
                }

                taskState = newTaskState;
                newTaskState = TaskState.MAX;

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

            case TaskState.ITI:
                // Renders the next trial's stimulus at the start of the interval, so Update can
                // check stim.AllSoundsReady when the interval ends. For example, with
                // InterTrialInterval 2.0 entered at Time.time 10, stateTimer becomes 12.
                stim.BuildSet(trialSet);
                interTrialInterval = sentenceTask.InterTrialInterval;

                stateTimer = Time.time + (float)interTrialInterval;

                taskResponses.Clear();
                taskResponseTimes.Clear();

                for (int Ind = 0; Ind < taskButtons.Length; Ind++)
                {
                    taskButtons[Ind].interactable = false;
                }

                if (showParams)
                {
                    ParameterDisplay.text = assessment.GetControlledParameterDisplay();
                }

                break;
            case TaskState.Stimulus:
                // GetClips throws at first enumeration if a slot is not built, which the readiness
                // checks in ITI and AwaitingStimulus guard against.
                presentationTime = Epoch.Time;
                taskResponses.Clear();
                taskResponseTimes.Clear();

                stimulus = stim.GetClips().First();
                clipPlayer.PlayStream(stimulus);
                break;
            case TaskState.AwaitingResponse:
                for (int Ind = 0; Ind < taskButtons.Length; Ind++)
                {
                    taskButtons[Ind].interactable = true;
                }

                break;
            case TaskState.Feedback:
                break;
            case TaskState.AwaitingStimulus:
                break;
            default:
                Debug.LogError($"Unexpected TaskState: {newTaskState}");
                break;
        }

        taskState = newTaskState;
        newTaskState = TaskState.MAX;
    }

    /// <summary>
    /// async void, so the caller does not wait for setup. Until newTaskState is set below, Update
    /// sees Menu with no pending transition and does nothing.
    /// </summary>
    public async void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        this.scriptContext = scriptContext;
        // Parameter initialization runs on the value returned by Clone, not on the argument
        // itself.
        assessment = assessmentInfo.Clone();
        PropertyGroupExtensions.InitializeParameters(assessment, scriptContext);
        await DichoticSentencesLibrary.WaitForLoaded();

        sentenceTask = assessment.TaskConfiguration as ISentenceTaskParameters;
        // A configuration that is not ISentenceTaskParameters ends setup; the window is popped
        // once the dialog is dismissed.
        if (sentenceTask == null)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Unknown Failure",
                                        "DichoticSentencesTask received inappropriate Stimulus type.  Report to developer.",
                                        _ => { menuManager.PopWindowState(false); });
            return;
        }

        stim = assessment.StimulusCollection.ConstructSound(1);
        dichoticSentencesStim = stim.GetDSIRenderer();
        algorithmHandler = menuManager.StartAlgorithm(assessment, scriptContext, 0.5);
        // A null handler stops setup here, before any log file is created or any state change is
        // queued.
        if (algorithmHandler == null)
        {
            return;
        }

        trialNum = 0;

        taskStartTime = Epoch.Time;
        assessmentName = assessment.Name;
        // An unnamed assessment gets a name built from its stimuli; for example, titles A and B
        // give Custom_A_B. The name is then sanitized for use as a file name.
        if (string.IsNullOrEmpty(assessmentName))
        {
            assessmentName = "Custom_" + string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
        }

        assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomAssessment");
        LogManager.CreateNewAssessmentLogFile(assessmentName,
                                              TaskType.DSI,
                                              assessment,
                                              scriptContext.Serialize());


        interTrialInterval = sentenceTask.InterTrialInterval;
        feedbackDuration = (float)sentenceTask.FeedbackDuration;

        // Although it is set before the display setup below, the transition cannot run until an
        // Update after this method returns.
        newTaskState = TaskState.ITI;

        showParams = assessment.TestingFeatures.GetDisplayParameters();
        showFeedback = assessment.TestingFeatures.GetDisplayFeedback();

        ParameterDisplay.gameObject.SetActive(showParams);
        if (showParams)
        {
            ParameterDisplay.text = assessment.GetControlledParameterDisplay();
        }

        foreach(Button button in taskButtons)
        {
            button.interactable = false;
        }

        feedbackText.gameObject.SetActive(false);
    }
    /// <summary>
    /// Handles a click on button index sentence. Each button is disabled after its click, so a
    /// trial collects two distinct indices. On the second click the pair is checked against the
    /// renderer's targets, logged with both response times, and the bool result is submitted to the
    /// algorithm. The next state is Feedback with a timer when feedback is shown, otherwise ITI.
    /// trialNum counts completed trials from 0.
    /// </summary>
    public void ResponseClicked(int sentence)
    {
        clipPlayer.Stop(false);

        taskResponses.Add(sentence);
        taskResponseTimes.Add(Epoch.Time);

        taskButtons[sentence].interactable = false;

        if (taskResponses.Count == 2)
        {
            bool correct = dichoticSentencesStim.VerifyTargets(taskResponses);

            LogManager.LogDichoticSentenceTrial(
                trialNum,
                dichoticSentencesStim.GetTargets(),
                taskResponses,
                correct,
                presentationTime,
                taskResponseTimes,
                assessment.GetLoggedParameters());

            algorithmHandler.SubmitTrialResult(correct);

            if (showFeedback)
            {
                feedbackText.gameObject.SetActive(true);

                if (correct)
                {
                    feedbackText.text = "Correct";
                }
                else
                {
                    feedbackText.text = "Incorrect";
                }

                stateTimer = Time.time + feedbackDuration;
                newTaskState = TaskState.Feedback;
            }
            else
            {
                newTaskState = TaskState.ITI;
            }

            trialNum = trialNum + 1;
        }
    }

    public override void FocusAcquired() { }

    /// <summary>
    /// Clears both players and drops the references set in BeginTask, so BeginTask must run again
    /// before the engine is reused.
    /// </summary>
    public override void FocusLost()
    {
        clipPlayer.Clear();
        ContinuousClipPlayer.Clear();
        stimulus = null;
        stim = null;
        assessment = null;
        algorithmHandler = null;
        sentenceTask = null;
    }
}
