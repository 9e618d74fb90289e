/*
 * Runs the app's screen navigation as a pushdown stack of window states and plays batteries of
 * stages through it. RunBattery first checks a battery: that it has stages, that no sub-battery
 * contains itself, and that every stage parses. It then queues warning and input stages to run
 * ahead of the battery and pulls stages one at a time from a lazily flattened sequence.
 * NextBatteryPhase shows the panel for each stage that needs one and passes straight over stages
 * that need none. PopWindowState is the shared exit of every panel: while a battery runs it
 * advances to the next stage, and only when stages run out does it return to the state saved when
 * the battery began. At start-up the settings panel is shown, and stored result logs are uploaded
 * if a connection exists and the server accepts this app version.
 */
using BGC.Utility;
using BGC.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using BGC.MonoUtility;
using Cognitive.MatrixReasoning;
using Cognitive.DogsAndMonkeys;
using Stimuli;
using BGC.Scripting;
using Stimuli.Elements;
using Application = UnityEngine.Application;
using Stimuli.Transforms;
using System.Threading.Tasks;

// A State Machine that manages the selected Menu Panel and displays the correct engine panel through the main AppManager
public class MenuManager : MonoBehaviour
{
    // State used for direction control as well as used by other scripts to set the appropriate window state.
    public enum WindowState 
    {
        // Main Menu Panels
        Title,                                                                  //Title Menu contains three buttons that connect to untracked panel of reports, settings, assessments
        Battery,                                                                //Access Battery Customization Panel through Assessments Menu
        Assessments,                                                            //Access Assessments Customization Panel through Assessments Menu

        // On-Task Panels
        QAAQTask,                                                               //Access by Running non reference test assessments from Assessments Menu (4I-2AFC)
        QCCQTask,
        SRTask,                                                                 //Access through Title Menu (Spacial Release From Masking)
        DSITask,                                                                //Access by Running DSI Task from Assessments Menu (Dichotic Sentences)
        REABXTask,                                                              //Access by Running REAB-X from Assessments Menu

        // Auxillery Panels
        Settings,                                                               //Allows for the change in various widgets (user name, inital and maximum values of flutter at front end, etc.)
        Manage,
        ViewReports,                                                            //View Reports, settings, and manage sections.

        Break,                                                                  //This panel is to prevent the user from doing anything for a determined amount of time once called up.

        Input,                                                                  //This panel allows the user to input various events including names or test numbers.
        Survey,                                                                 //This panel allows the user to input survey responses.
        Instructions,                                                           //This panel allows the use to read instructions for delivered tasks.
        Report,                                                                 //This panel displays assesment results with attached plots.
        Visualization,                                                          //This panel displays the visualization of an individual assesment prepared in stages.
        MatrixReasoning,                                                        //This panel displays an engine with a purpose of matrix reasoning

        DogsAndMonkeys,                                                         //This panel displays an engine for Dog and Mokey Assessment
    }

    // Mode used to control how the BatteryStageInfo list is iterated.
    private enum BatteryTraversalMode
    {
        Forward,                                                                //Battery stages are sequentially returned from the SubBatteryStageInfo list.
        Reverse,                                                                //Battery stages are returned in reverse order.  This is used to verify that there are no invalid paths.
        Running,                                                                //Battery Stages are sequentially returned from the SubBatteryStageInfo list, and implict transforms are added as necessary
        MAX,
    }

    [Header("Engine References")]
    [SerializeField] 
    BGC.UI.Panels.ModePanelManager panelManager;                                // The AppPanelManager to manage the different panels.

    [SerializeField] 
    TitleScreenUI titleScreenManager;                                           // The AppPanelManager to manage the TitlePanel.
    [SerializeField] 
    ManagePanelUI managePanelUI;                                                // The AppPanelManager to manage the ManagementPanel.
    [SerializeField] 
    ViewReportsPanelUI viewReportsPanelUI;                                      // The AppPanelManager to manage the ViewReportsPanel
    [SerializeField] 
    AssessmentSettingsUI assessmentSettingsUI;                                  // The AppPanelManager to manage the AssessmentSettingsPanel.
    [SerializeField] 
    BatteryCustomizationUI batteryCustomizationUI;                              // The AppPanelManager to manage the BatteryCustomizationPanel.
    [SerializeField] 
    BreakPanelUI breakPanelUI;

    [SerializeField] 
    QAAQTaskEngine qaaqTaskEngine;                                              // The Game Manager to manage the QAAQTask.
    [SerializeField] 
    QCCQTaskEngine qccqTaskEngine;                                              // The Engine to manage the QCCQTask (nonapplicable).
    [SerializeField] 
    SpatialReleaseEngine spatialReleaseTaskEngine;                              // The Engine to manage the SpatialReleaseTask.
    [SerializeField] 
    DichoticSentencesTaskEngine dichoticSentencesEngine;                        // The Engine to manage the DichoticSentencesTask.
    [SerializeField] 
    SwipeTaskEngine _REABXTaskEngine;                                           // The Engine to manage the REABX Task.

    [SerializeField] 
    SettingsInnerPanel settingsMenu;                                            // The AppPanelManager to manage the SettingsPanel

    [SerializeField] 
    InputPanelUI inputPanelUI;                                                  // The AppPanelManager to manage the InputPanel
    [SerializeField] 
    SurveyPanelUI surveyPanelUI;                                                // The AppPanelManager to manage the SurveyPanel
    [SerializeField] 
    ReportPanelUI reportPanelUI;                                                // The AppPanelManager to manage the ReportPanel
    [SerializeField]
    InstructionsPanelUI instructionsPanelUI;                                    // The AppPanelManager to manage the InstructionsPanel
    [SerializeField]
    VisualizationPanelUI visualizationPanelUI;                                  // The AppPanelManager to manage the VisualizationPanel
    [SerializeField]
    MatrixReasoningEngine matrixReasoningEngine;                                // The GameManager to manage the MatrixReasoning game.
    [SerializeField]
    DogsAndMonkeysEngine dogsAndMonkeysEngine;                                  // The GameManager to manage the DogsAndMonkeys game.

    [Header("Modals")]
    [SerializeField]
    ModalDialog modalDialog;                                                    // The Modal Dialog Handling Battery Not Complete Framework.
    [SerializeField]
    ModalListDialog modalListDialog;                                            // The ModalListDialog for the purpose of user debugging.

    [SerializeField]
    StatusPanel statusPanel;                                                    // StatusPanel for updating status of files being uploaded to database.

    /// <summary>
    /// PlayerPrefs key that records which re-upload pass has completed on this device;
    /// HandleUploads compares its stored value against reuploadVer.
    /// </summary>
    private const string reuploadFlag = "ReUploadedData";
    private const int reuploadVer = 0;

    /// <summary>
    /// Lazy enumerator over the flattened stage sequence built by GenerateBatteryStages in Running
    /// mode. Each MoveNext in NextBatteryPhase produces one stage. It is null before the first
    /// battery and after PopWindowState ends one.
    /// </summary>
    private IEnumerator<BatteryStageInfo>   batteryStages;                      // The battery stage being currently processed.
    /// <summary>
    /// Set only by RunBattery and cleared only by PopWindowState. PopWindowState uses it to decide
    /// whether a pop advances a running battery or simply leaves the current window.
    /// </summary>
    private BatteryInfo                     currentBattery;                     // The battery currently being run.
    /// <summary>
    /// A new context is made for every RunBattery. NextBatteryPhase saves its report before each
    /// step, and the stage panels, script stages and task engines all receive this same instance.
    /// </summary>
    private GlobalRuntimeContext            scriptContext;                      // The data persistence storage object for the application, used by the script and report.
    /// <summary>
    /// Prefix that ReportUserName puts before the user name in the status panel title;
    /// HandleUploads sets it to name the current upload pass.
    /// </summary>
    private string                          uploadStage = "";                   // The state of uploading we are in

    /// <summary>
    /// Unity runs Awake before any Start, so both dialogs are initialized before Start or a battery
    /// check can show a modal.
    /// </summary>
    private void Awake()
    {
        // Hack: Unfortunately, Object(s) that use stencil operations cull what is inside their own RectMask2D component.  This line fixes it.
        this.GetComponent<RectMask2D>().enabled = true;

        modalDialog.Initialize();                                               // Awake handles initalizing the modal dialog for use throughout the app.
        modalListDialog.Initialize();                                           // Awake handles the ability to use the ModalListDialog.

    }

    /// <summary>
    /// Start-up order: show the settings panel at once, show the status panel, then ask the server
    /// whether this app version is accepted. The callback decides whether uploads start or the
    /// status panel is hidden.
    /// </summary>
    private void Start()
    {
        // Assigned directly rather than through SetWindowState, because the panel is set
        // immediately on the next line. The first later push saves this Settings state as the
        // bottom entry of windowStack.
        currentWindowState = WindowState.Settings;                              // Set to the Settings Panel on Game Start-up.
        panelManager.ImmediatePanelSet(settingsMenu);                                    // Set immediately to the Settings Panel.  The Coroutine does not run fast enough.
        statusPanel.gameObject.SetActive(true);
        // The callback receives whether a connection exists and whether the server accepts this
        // version. The status panel stays visible only on the path that calls HandleUploads, which
        // hides it when the uploads finish; every other path hides it here.
        AWSServer.UsingAcceptedServerVersion(statusPanel, ((internet, validServerVersion) =>
        {
            if(validServerVersion)
            {
                if (internet)
                    HandleUploads();
                else
                    statusPanel.gameObject.SetActive(false);
            }
            else
            {
                statusPanel.gameObject.SetActive(false);

                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Please Update", "App version is no longer supported. Please update.", null);
            }
        }));
    }

    // Sets the window state to a new value.
    public void SetWindowState(WindowState state, ShowPanelMode mode = ShowPanelMode.ShowNormal)
    {
        currentWindowState = state;
        panelManager.SetPanelActive(GetModePanel(state), mode);
    }

    // Saves the old window state in the history state machine.  Effectively setting up a pushdown state machine behavior.
    public void PushWindowState(WindowState state)
    {
        // The state being left is saved before switching, so a later PopWindowState returns to it
        // with the Backup transition.
        windowStack.Push(currentWindowState);
        SetWindowState(state, ShowPanelMode.Forward);
    }

    // Run Battery currently only runs an Assessment because Assessments pilfer code from Batteries.  This will be more fully
    // fleshed out when needed.
    public void RunBattery(BatteryInfo info)
    {
        // Verification also rebuilds prependedStages. On failure a modal has already been shown
        // and nothing has been pushed, so no pop is owed.
        if(!PreprocessAndVerifyBattery(info))
            return;

        // This saved state is where PopWindowState returns once the battery's last stage finishes
        // or the battery is aborted.
        windowStack.Push(currentWindowState);

        // Reset so that Running mode in the generator does not inherit a false result left by a
        // conditional in an earlier battery.
        lastConditionalBatteryTest = true;

        currentBattery                                  = info;
        scriptContext                                   = new GlobalRuntimeContext();
        scriptContext.batteryReport                     = new BGC.Reports.ReportElement(BGC.Users.PlayerData.UserName, info.Name, DateTime.Now);

        // Only an enumerator is stored here; no stage is produced until NextBatteryPhase calls
        // MoveNext. That lets each conditional stage's result be known before the generator
        // decides whether to expand its sub-battery. The prepended warning and input stages come
        // out first.
        batteryStages = GenerateBatteryStages(info.batteryStages, BatteryTraversalMode.Running, prependedStages).GetEnumerator();

        ++SettingsMenu.SessionNumber;
        // NextBatteryPhase increments RunNumber before taking each stage, so starting at -1 gives
        // the first stage run number 0. For example, a script stage followed by a break stage gets
        // 0 for the script and 1 for the break.
        SettingsMenu.RunNumber = -1;

        // False here means the flattened sequence produced no stage that shows a panel. The
        // modal's callback then pops the state pushed above. The enumerator is already exhausted
        // at that point, so PopWindowState's own NextBatteryPhase call returns false and the pop
        // goes through.
        if(!NextBatteryPhase()) //This handles the weird case where the SubBattery only has sub battery stages that are disabled, and empty batteries
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, 
                                        "Invalid Battery",
                                        "You cannot run a Battery with no rendered stages.",
                                        _ =>
                                        {
                                            PopWindowState();
                                        });
        }
    }

    /// <summary>
    /// Wraps one stage in a throwaway battery so it goes through the same verification, prepended
    /// warnings and stage runner as a full battery.
    /// </summary>
    public void RunTestBatteryStage(BatteryStageInfo stageInfo)
    {
        var battery = new BatteryInfo("Test Battery", "", false); //Generate a fake battery that can be used to satisfy the battery stage runner
        battery.batteryStages.Add(stageInfo);
        RunBattery(battery);
    }

    public void RunTestAssessment(AssessmentInfo assessment)
    {
        // The assessment is wrapped in a stage so the battery runner can play it like any other
        // stage, including the implicit level regulation added while running.
        var assessmentStage = new LocalAssessmentStageInfo(assessment);              //Create a pseudogeneric LocalAssessmentStageInfo
        var battery         = new BatteryInfo("Assessment Test Battery", "", false); //Generate a fake battery that will be played once
        battery.batteryStages.Add(assessmentStage);

        RunBattery(battery);
    }

    public void VisualizeAssessment(AssessmentInfo assessment)
    {
        var visualizationStage  = new VisualizationStageInfo(assessment);                   //Create a pseudogeneric VisualizationStageInfo
        var battery             = new BatteryInfo("Visualization Test Battery", "", false); //Generate a fake battery that will be played once
        battery.batteryStages.Add(visualizationStage);

        RunBattery(battery);
    }

    /// <summary>
    /// Runs every check before anything is pushed or created, and rebuilds prependedStages for
    /// RunBattery. The returned flag is the only signal to the caller; each failure has already
    /// been reported in a modal.
    /// </summary>
    bool PreprocessAndVerifyBattery(BatteryInfo batteryInfo) //returns false if battery fails verification
    {
        // Cleared first so warnings from a previously checked battery never carry into this one,
        // even when this check fails part way through.
        prependedStages.Clear();

        // VERIFICATIONS
        if (batteryInfo.batteryStages.Count == 0)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok,
                                    "Invalid Battery",
                                    "This battery cannot run as it has no stages.",
                                    null);
            return false;
        }

        // A fresh empty set starts the depth-first path. This check must pass before the stage
        // walk below, which recurses through sub-batteries and would never terminate on a cycle.
        if (!VerifyBattery(batteryInfo, new HashSet<BatteryInfo>()))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok,
                                        "Battery Loop Error",
                                        "There appears to be a circular loop of subbatteries in this battery.  Execution will never end.",
                                        null);
            return false;
        }

        // RECTIFY INPUT VARIABLES
        var inputVariableRectifier   = new InputRectificationContainer();

        // Holds the name of the stage being processed. It is set before that stage's rectifier
        // call, so an exception thrown while processing a stage is reported under that stage's own
        // name.
        string displayText = "";

        try
        {
            // Reverse mode walks the flattened stages from last to first. It expands every
            // sub-battery whose Battery is set, whatever its condition, and adds no level
            // regulation, so every stage that could run gets parsed here.
            foreach(var batteryStage in GenerateBatteryStages(batteryInfo.batteryStages, BatteryTraversalMode.Reverse)) //We do this to fail fast if there is going to be a problem
            {
                displayText = batteryStage.DisplayText;
                batteryStage.UpdateStateVarRectifier(inputVariableRectifier);
            }
        }
        catch(KeyEmptyException exception)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok,
                                        "Parsing Error",
                                        $"Parsing assessment stage \"{displayText}\" failed because a non-optional parameter in {exception.keyPath} was left blank.",
                                        null);
            return false;

        }
        catch (KeyMismatchException exception)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok,
                                        "Parsing Error",
                                        $"Parsing assessment stage \"{displayText}\" failed on parameter \"{exception.keyName}\" at \"{exception.keyPath}\" with Error: {exception.Message}.",
                                        null);
            return false;

        }
        catch (ScriptParsingException exception)
        { 
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok,
                                        "Parsing Error",
                                        $"Parsing assessment stage \"{displayText}\" failed on " +
                                        $"line {exception.line} column {exception.column} with error: {exception.Message}.",
                                        null);
            return false;

        }

        // The device volume is read each time a battery is checked, and anything below 1.0
        // prepends a warning. The order of the Add calls is the order the stages run: volume
        // warning, then level regulation warning, then the input stage.
        if (NativeMethods.GetVolume() < 1.0f)
        {
            prependedStages.Add(new InstructionsStageInfo("Volume Warning", "The volume is not currently set to maximum.\nPART is intended to be run at maximum volume.  Please set the volume to 100% before proceeding."));
        }

        // This decides only whether to show the warning; the regulators themselves are added
        // later, by the Running walk, to each stage that lacks one.
        if (RequiresLevelRegulation(batteryInfo))
        {
            prependedStages.Add(new InstructionsStageInfo("Level Regulation Warning","Some stimuli being run did not have any level regulation set.\nThis has been added at 50 dB SPL"));
        }

        // The input stage is prepended, so values for these variables are collected before any
        // battery stage runs.
        if (inputVariableRectifier.unsatisfiedVariables.Count != 0)
        {
            var input = new InputStageInfo("Unsatisfied Variables", "Enter the following values");
            input.HandleUnsatisfiedVariables(inputVariableRectifier);
            prependedStages.Add(input);
        }

        return true; //If we got this far, the battery should be good
    }

    // Load a preexisting battery to the Battery Customization Menu alter it, and save it.
    public void PushBatteryToEditor(string batteryName)
    {
        PushWindowState(WindowState.Battery);
        batteryCustomizationUI.FillSelectedBattery(batteryName);
    }

    // Load a shared preexisting LocalAssessment to the Assessment Customization Menu alter it, and save it.
    public void PushSharedAssessmentToEditor(AssessmentInfo assessment)
    {
        
        assessmentSettingsUI.LoadAssessmentInfo(assessment);
        PushWindowState(WindowState.Assessments);
    }

    // Load a local preexisting LocalAssessment to the Assessment Customization Menu alter it, and save it.
    public void PushLocalAssessmentToEditor(LocalAssessmentStageInfo localAssessmentStageInfo)
    {
        assessmentSettingsUI.LoadLocalAssessmentInfo(localAssessmentStageInfo);
        PushWindowState(WindowState.Assessments);
    }

    // Causes the state machine to go back to the previous state that we were in.
    public void PopWindowState(bool abortOngoingBattery = false)
    {
        // There are three ways to leave the current state: no battery is running, an explicit
        // abort, or NextBatteryPhase finding no more stages. Otherwise NextBatteryPhase has
        // already shown the next stage's panel and windowStack is left untouched, so one call per
        // finished panel advances a battery by one stage. Example: for a battery of a break then a
        // report, RunBattery shows the break; the first pop shows the report; the second finds the
        // sequence exhausted and returns to the state pushed by RunBattery.
        if(currentBattery is null || abortOngoingBattery || !NextBatteryPhase())
        {
            batteryStages   = null;
            currentBattery  = null;

            // Stack.Pop throws on an empty stack, so each pop must match an earlier push.
            // scriptContext is kept here and replaced by the next RunBattery.
            SetWindowState(windowStack.Pop(), ShowPanelMode.Backup);
        }
    }

    // Clear the window stack.  Used by external scripts.
    public void ClearWindowStack()
    {
        // Discards every saved state, so the next PopWindowState needs a push made after this
        // call.
        windowStack.Clear();
    }

    // Proceeds to the next phase of the battery.  We introduce battery states for purpose of users in the future
    // who might be taking a test and might have a temporary break. Tests will finish the battery after returning to the app.
    public bool NextBatteryPhase()
    {
        // Requires RunBattery to have set scriptContext and batteryStages. SaveIfNecessary runs
        // before every advance, including the final one that finds no stages left, so the stage
        // that just finished is covered.
        scriptContext.batteryReport.SaveIfNecessary();

        // Counted for every stage pulled, including stages passed over without a panel, because
        // passed-over stages recurse back into this method.
        ++SettingsMenu.RunNumber;

        // I don't really like this pattern, specifically the bool, but it works for now.
        if(!batteryStages.MoveNext())
            return false;

        // Stays false when a panel was shown, whether for the stage itself or for an error break.
        // This call then returns true and the battery waits for that panel. It is set to true for
        // stages that need no panel, which makes the last line move straight on to the next stage.
        bool batteryStageHandled = false;

        BatteryStageInfo batteryStageInfo = batteryStages.Current;

        switch (batteryStageInfo)
        {
            // A plain sub-battery stage arrives here only with a null Battery, because otherwise
            // the generator yields the sub-battery's own stages in its place. The break panel then
            // names the missing sub-battery.
            case SubBatteryStageInfo subBatteryInfo: 
                if(subBatteryInfo.Battery is null)
                {
                    breakPanelUI.StartBreak($"Missing SubBattery: {subBatteryInfo.DisplayText}", 6, false);
                    SetWindowState(WindowState.Break, ShowPanelMode.SubForward);
                    break;
                }

                batteryStageHandled = true; 
                break;
            // The generator yields the conditional stage itself before any of its contents. Its
            // condition is therefore evaluated here, against the current scriptContext, and stored
            // in lastConditionalBatteryTest before the next MoveNext resumes the generator. The
            // generator reads that flag to decide whether to expand the sub-battery. Example: if
            // ShouldRunBattery returns false, this stage is passed over and the next MoveNext
            // skips the whole sub-battery.
            case ConditionalSubBatteryStageInfo condSubBatteryInfo:
                try
                {
                    lastConditionalBatteryTest = condSubBatteryInfo.ShouldRunBattery(scriptContext);
                }
                catch(ScriptRuntimeException exception)
                {
                    ShowScriptRuntimeError(condSubBatteryInfo.DisplayName, exception);
                    break;
                }

                // The stage is passed over when the condition is false, or when it is true and the
                // sub-battery exists, since the sub-battery's stages follow from the generator.
                // Only a true condition with a missing sub-battery reaches the break below.
                if (!lastConditionalBatteryTest || condSubBatteryInfo.Battery != null)
                {
                    // Skip to the next stage.
                    batteryStageHandled = true;
                    break;
                }

                breakPanelUI.StartBreak($"Missing SubBattery: { condSubBatteryInfo.DisplayText }", 6, false);
                SetWindowState(WindowState.Break, ShowPanelMode.SubForward);

                break;
            // RunAssessment always shows a task panel or a break, or throws, so
            // batteryStageHandled stays false for this case.
            case AssessmentStageInfo                assessmentStageInfo:
                if (assessmentStageInfo.Assessment is null)
                {
                    breakPanelUI.StartBreak($"Missing Assessment: {assessmentStageInfo.DisplayText}", 6, false);
                    SetWindowState(WindowState.Break, ShowPanelMode.SubForward);
                    break;
                }
                RunAssessment(assessmentStageInfo.Assessment);
                break;
            case BreakStageInfo                     breakStageInfo: 
                breakPanelUI.StartBreak(breakStageInfo.breakText, breakStageInfo.breakDuration, breakStageInfo.automaticallyEndBreak, breakStageInfo.allowSkipBreak);
                SetWindowState(WindowState.Break, ShowPanelMode.SubForward);
                break;
            case InputStageInfo                     inputStageInfo: 
                inputPanelUI.StartInput(inputStageInfo.header, inputStageInfo.body, inputStageInfo.inputElements, scriptContext);
                SetWindowState(WindowState.Input, ShowPanelMode.SubForward);
                break;
            case ReportStageInfo                    reportStageInfo:
                reportPanelUI.ShowReport(reportStageInfo.header, reportStageInfo.body, reportStageInfo.reportElements, scriptContext);
                SetWindowState(WindowState.Report, ShowPanelMode.SubForward);
                break;
            // A script needs no panel, so it is passed over on success, and its effects on
            // scriptContext are visible to every later stage. A ScriptRuntimeException shows a
            // break instead of stopping the battery.
            case ScriptStageInfo scriptStageInfo:
                try
                { 
                    scriptStageInfo.Execute(scriptContext);
                    batteryStageHandled = true;
                }
                catch (ScriptRuntimeException exception)
                {
                    ShowScriptRuntimeError(scriptStageInfo.DisplayName, exception);
                }
                break;
            case InstructionsStageInfo              instructionsStageInfo:
                instructionsPanelUI.ShowInstructions(instructionsStageInfo.header, instructionsStageInfo.instructionsElements);
                SetWindowState(WindowState.Instructions, ShowPanelMode.SubForward);
                break;
            case SurveyStageInfo                    surveyStageInfo:
                surveyPanelUI.StartSurvey(
                    surveyStageInfo.title,
                    surveyStageInfo.question,
                    surveyStageInfo.lowerBound,
                    surveyStageInfo.upperBound,
                    surveyStageInfo.outputKey,
                    scriptContext
                    );
                SetWindowState(WindowState.Survey, ShowPanelMode.SubForward);
                break;
            case VisualizationStageInfo visualizationStageInfo:
                SetWindowState(WindowState.Visualization, ShowPanelMode.SubForward);
                visualizationPanelUI.ShowVisualization(visualizationStageInfo.Assessment, scriptContext);
                break;
            case MatrixReasoningStageInfo matrixReasoningStageInfo:                         //From MatrixReasoningStageInfo Deserialization, we find what form to run
                matrixReasoningEngine.PrepareMRAssessment(matrixReasoningStageInfo.showTutorial, matrixReasoningStageInfo.showScore, matrixReasoningStageInfo.formNumber);
                SetWindowState(WindowState.MatrixReasoning, ShowPanelMode.SubForward);
                break;
            case DogsAndMonkeysStageInfo dogsAndMonkeysStageInfo:                           // From DogsAndMonkeys Deserialization, we find whether to show the score
                dogsAndMonkeysEngine.PrepareAssessment(dogsAndMonkeysStageInfo.showScore);
                SetWindowState(WindowState.DogsAndMonkeys, ShowPanelMode.SubForward);
                break;
            // An unknown stage type is logged and passed over, so the battery continues with the
            // next stage instead of stalling.
            default:
                Debug.LogError($"Unimplemented BatteryStageInfo Support: {batteryStages.Current}");
                // Some way for us to safely exit the battery.
                batteryStageHandled = true;
                break;
        }

        // Returns true when a panel is showing for this battery. For a stage marked handled it
        // recurses, so a run of consecutive panel-less stages, such as scripts, is processed
        // within one call, with one level of recursion per stage.
        return !batteryStageHandled || NextBatteryPhase(); 
    }

    /// <summary>Shows the Script Runtime Error break for the stage; the battery goes on after it.</summary>
    void ShowScriptRuntimeError(string stageName, ScriptRuntimeException exception)
    {
        breakPanelUI.StartBreak($"Script Runtime Error: Battery stage \"{stageName}\" failed with error: {exception.Message}.", 30, false);
        SetWindowState(WindowState.Break, ShowPanelMode.SubForward);
    }

    /// <summary>
    /// Starts the assessment's algorithm. A step script that fails ends the assessment with the Script
    /// Runtime Error break instead, and null is returned.
    /// </summary>
    public Stimuli.Algorithms.AlgorithmHandlerBase StartAlgorithm(AssessmentInfo assessment, GlobalRuntimeContext context, double guessRate)
    {
        try
        {
            return assessment.Algorithm.GetHandler(context, guessRate);
        }
        catch (ScriptRuntimeException exception)
        {
            ShowScriptRuntimeError(assessment.Name, exception);
            return null;
        }
    }

    void RunAssessment(AssessmentInfo assessment)
    {
        // A missing module shows a break instead of starting the task, and the battery moves on
        // when PopWindowState is next called.
        if(!assessment.GetHasRequiredModules())
        {
            breakPanelUI.StartBreak($"Missing Module for assessment: {assessment.Name}", 30, false);
            SetWindowState(WindowState.Break, ShowPanelMode.SubForward);
            return;
        }

        // Each implemented task type switches to its panel first and then calls BeginTask with the
        // assessment and scriptContext. The two interval types listed show a not-yet-implemented
        // break instead. Any other value is logged and then thrown out through NextBatteryPhase to
        // its caller.
        switch (assessment.TaskType)
        {
            case TaskType._4I2C:
                breakPanelUI.StartBreak($"Four Interval Choice Tasks\n\nNot Yet Fully Implemented: {assessment.Name}", 6, false);
                SetWindowState(WindowState.Break, ShowPanelMode.SubForward);
                break;
            case TaskType._3I2A:
                breakPanelUI.StartBreak($"Three Interval Tasks\n\nNot Yet Fully Implemented: {assessment.Name}", 6, false);
                SetWindowState(WindowState.Break, ShowPanelMode.SubForward);
                break;
            case TaskType._4I2A:
                SetWindowState(WindowState.QAAQTask, ShowPanelMode.SubForward);
                qaaqTaskEngine.BeginTask(assessment, scriptContext);
                break;
            case TaskType.CRMGrid:
                SetWindowState(WindowState.SRTask, ShowPanelMode.SubForward);
                spatialReleaseTaskEngine.BeginTask(assessment, scriptContext);
                break;
            case TaskType.REABX:
                SetWindowState(WindowState.REABXTask, ShowPanelMode.SubForward);
                _REABXTaskEngine.BeginTask(assessment, scriptContext);
                break;
            case TaskType.DSI:
                SetWindowState(WindowState.DSITask, ShowPanelMode.SubForward);
                dichoticSentencesEngine.BeginTask(assessment, scriptContext);
                break;
            default:
                Debug.LogError($"Unexpected TaskType: {assessment.TaskType}");
                throw new Exception($"Unexpected TaskType: {assessment.TaskType}");
        }
    }

    // Helper function for getting the correct AppPanelPanel based on the state
    ModePanel GetModePanel(WindowState state)
    {
        // Every declared WindowState has a case, so the null default is reached only by a value
        // cast from an integer outside the enum; SetWindowState would then hand null to the panel
        // manager.
        switch (state)                                                          //From the current WindowState, we find what state we are in
        {
            case WindowState.Title:            
                return titleScreenManager;                                      //Returns the TitlePanel
            case WindowState.Manage:
                return managePanelUI;                                           //Returns the Management Panel
            case WindowState.ViewReports:
                return viewReportsPanelUI;                                      //Returns the Reports Panel
            case WindowState.Battery:            
                return batteryCustomizationUI;                                  //Returns the BatteryCustomization Panel
            case WindowState.Assessments:      
                return assessmentSettingsUI;                                    //Returns the SettingsPanel for Assessments
            case WindowState.QAAQTask:         
                return qaaqTaskEngine;                                          //Returns the TaskPanel for the QAAQ Task
            case WindowState.QCCQTask:         
                return qccqTaskEngine;                                          //Returns the TaskPanel for the QCCQ Task
            case WindowState.SRTask:           
                return spatialReleaseTaskEngine;                                //Returns the TaskPanel for the Spatial Release Task
            case WindowState.DSITask:          
                return dichoticSentencesEngine;                                 //Returns the TaskPanel for the DSI Task
            case WindowState.REABXTask:
                return _REABXTaskEngine;                                        //Returns the TaskPanel for the REABX Task
            case WindowState.Settings:             
                return settingsMenu;                                            //Returns the Settings Panel
            case WindowState.Break:
                return breakPanelUI;                                            //Returns the Break Panel
            case WindowState.Input:
                return inputPanelUI;                                            //Returns the Input Panel
            case WindowState.Survey:
                return surveyPanelUI;                                           //Returns the Survey Panel
            case WindowState.Instructions:         
                return instructionsPanelUI;                                     //Returns the Instructions Panel
            case WindowState.Report:
                return reportPanelUI;                                           //Returns the Report Panel
            case WindowState.Visualization:        
                return visualizationPanelUI;                                    // Returns the visualization Panel
            case WindowState.MatrixReasoning:      
                return matrixReasoningEngine;                                   // Returns the matrix reasoning panel
            case WindowState.DogsAndMonkeys:       
                return dogsAndMonkeysEngine;                                    // Returns the dogs and monkeys panel
            default:
                Debug.LogError($"Unsupported WindowState: {state}");
                return null;
        }
    }

    //Generate Battery Stages linearly.  This resolves things like subbatteries.
    //You can generate them in regular, forward, order or in reverse order.
    IEnumerable<BatteryStageInfo> GenerateBatteryStages(IEnumerable<BatteryStageInfo> batteryStages, BatteryTraversalMode mode, IEnumerable<BatteryStageInfo> prependedStages = null)
    {
        // This is an iterator, so nothing runs until the caller enumerates it. In Running mode
        // NextBatteryPhase steps it one stage at a time, so the lastConditionalBatteryTest read
        // below sees the value written for the conditional stage just yielded. Prepended stages
        // are joined only at the top level, since the recursive calls pass none.
        if (prependedStages != null && prependedStages.Count() != 0)
            batteryStages = prependedStages.Concat(batteryStages);

        // Reversal applies at every level, because the recursive calls below pass the same mode.
        // Example: stages A, sub-battery [B, C], D yield D, C, B, A in Reverse and A, B, C, D in
        // the other modes.
        if(mode == BatteryTraversalMode.Reverse)
            batteryStages = batteryStages.Reverse();

        foreach(var batteryStage in batteryStages)
        {
            switch (batteryStage)
            {
                // A sub-battery is replaced by its own flattened stages. The sub-battery stage
                // itself is yielded only when Battery is null, so that NextBatteryPhase can report
                // it as missing.
                case SubBatteryStageInfo subBatteryStageInfo:
                    if(subBatteryStageInfo.Battery is null)
                    {
                        yield return subBatteryStageInfo; //We have no where to go!
                        continue;
                    }

                    // ReSharper disable once PossibleNullReferenceException
                    foreach (var batteryStageInfo in GenerateBatteryStages(subBatteryStageInfo.Battery.batteryStages, mode))
                        yield return batteryStageInfo;

                    break;
                // Unlike a plain sub-battery, the conditional stage is always yielded first so
                // NextBatteryPhase can evaluate it. In Running mode a false result skips the
                // contents, while Forward and Reverse always expand them when Battery is set.
                case ConditionalSubBatteryStageInfo condSubBatteryInfo:
                {
                    yield return condSubBatteryInfo;

                    if(condSubBatteryInfo.Battery is null || (mode == BatteryTraversalMode.Running && !lastConditionalBatteryTest))
                        continue;

                    // ReSharper disable once PossibleNullReferenceException
                    foreach (var batteryStageInfo in GenerateBatteryStages(condSubBatteryInfo.Battery.batteryStages, mode))
                        yield return batteryStageInfo; 


                    break;
                }
                case AssessmentStageInfo assessmentStageInfo:
                {

                    if (assessmentStageInfo.Assessment is null) //We still want to show this to the user to provide clarity that this didn't load
                    {
                        yield return assessmentStageInfo;
                        continue;
                    }

                    // Only Running mode substitutes a clone carrying a level regulator, so Forward
                    // and Reverse walks see the assessment as stored. The substitute is a new
                    // LocalAssessmentStageInfo, built again on each run.
                    if (mode == BatteryTraversalMode.Running && !assessmentStageInfo.Assessment.HasLevelRegulation())
                    {
                        yield return new LocalAssessmentStageInfo(CloneAndAddLevelRegulation(assessmentStageInfo.Assessment)); //We add an implicit level regulator here
                        continue;
                    }

                    yield return assessmentStageInfo;
                    break;
                }
                case VisualizationStageInfo visualizationStageInfo:
                {
                    if (visualizationStageInfo.Assessment is null) //Can't visualize an empty assessment, so this is devoid of meaning, equiv to a no op
                        continue;

                    // Same substitution as for assessment stages, rebuilt as a new
                    // VisualizationStageInfo so the visualization shows the regulated clone.
                    if (mode == BatteryTraversalMode.Running && !visualizationStageInfo.Assessment.HasLevelRegulation())
                    {
                        yield return new VisualizationStageInfo(CloneAndAddLevelRegulation(visualizationStageInfo.Assessment)); //We add an implicit level regulator here
                        continue;
                    }

                    yield return visualizationStageInfo;
                    break;
                }
                // Every other stage type, including the prepended instruction and input stages,
                // passes through unchanged.
                default:
                    yield return batteryStage;
                    break;
            }
        }
    }

    /// <summary>
    /// Works on the value returned by Clone, so the level regulator is added to that value and not
    /// to the instance passed in. The regulator is added to the transform collection, given its
    /// title, and linked to that collection as its parent.
    /// </summary>
    private static AssessmentInfo CloneAndAddLevelRegulation(AssessmentInfo assessment)
    {
        assessment = assessment.Clone();

        var levelRegulator = new LevelRegulatorTransform();

        assessment.StimulusCollection.TransformCollection.Transforms.Add(levelRegulator);

        levelRegulator.ItemTitle = "Level Regulation";
        ((IPropertyGroup)levelRegulator).SetParent(assessment.StimulusCollection.TransformCollection);

        return assessment;
    }

    // Wrecursively verify that we don't ever enter a loop of a Battery containing sub batteries containing the original battery.
    //If you do this, it will run forever.

    static bool VerifyBattery(BatteryInfo battery, HashSet<BatteryInfo> parents)
    {
        // Depth-first walk in which parents holds only the batteries on the current path, so a
        // failed Add means a battery contains itself somewhere below. Removing the battery on the
        // way out lets the same sub-battery appear in several branches. Example: A containing B
        // twice passes, because B is removed after its first visit; A containing B, which contains
        // A, fails when A is added again. Membership uses BatteryInfo's own equality.
        if(!parents.Add(battery))
            return false;
        
        foreach(var batteryStage in battery.batteryStages)
        {
            switch (batteryStage)
            {
                // Stages whose Battery is null have nothing to walk and are ignored here.
                case SubBatteryStageInfo subBatteryStageInfo when subBatteryStageInfo.Battery != null:
                    if(!VerifyBattery(subBatteryStageInfo.Battery, parents))
                        return false;
                    break;
                case ConditionalSubBatteryStageInfo condSubBatteryInfo when condSubBatteryInfo.Battery != null:
                    if (!VerifyBattery(condSubBatteryInfo.Battery, parents))
                        return false;
                    break;
            }
        }

        parents.Remove(battery);
        return true;
    }

    // Determine if this battery has level regulation enabled.
    // The first check is not respecting WhileRunning, ideally this extra code does not need to exist.
    private bool RequiresLevelRegulation(BatteryInfo batteryInfo)
    {
        // Forward mode expands every sub-battery, including conditional ones whatever their later
        // result, so the warning appears if any stage that could run lacks level regulation. The
        // generator never yields a visualization stage with a null Assessment, so the second case
        // needs no null test.
        foreach (var batteryStageInfo in GenerateBatteryStages(batteryInfo.batteryStages, BatteryTraversalMode.Forward))
        {
            switch (batteryStageInfo)
            {
                case AssessmentStageInfo assessmentStageInfo
                    when assessmentStageInfo.Assessment != null && !assessmentStageInfo.Assessment.HasLevelRegulation():
                case VisualizationStageInfo visualizationStageInfo
                    when !visualizationStageInfo.Assessment.HasLevelRegulation():
                    return true;
                default:
                    // do nothing.
                    break;
            }
        }

        return false;
    }

    // Update the status panel with info.
    void ReportRemainingFiles(int remainingFiles)
    {
        // Called through Progress<int>, which posts each report to the SynchronizationContext that
        // was current when HandleUploads created it, so the panel is updated on that context.
        statusPanel.Status = $"Remaining Files: {remainingFiles}";
    }

    void ReportUserName(string username)
    {
        // The title combines uploadStage with the reported user name, so it shows both which pass
        // is running and whose files are being sent.
        statusPanel.Title = $"{uploadStage} {username}";
    }

    /// <summary>
    /// Called from Start only when a connection exists and the server accepts this version. The
    /// re-upload runs first when it is needed, then the normal migration. Both Progress objects are
    /// created before any await, and the status panel is hidden only after both awaits complete.
    /// </summary>
    async void HandleUploads()
    {
        IProgress<string> reportUserName = new Progress<string>(ReportUserName);
        IProgress<int> reportRemainingFiles = new Progress<int>(ReportRemainingFiles);
        // The re-upload runs when the key is missing or holds a value below reuploadVer. Storing
        // reuploadVer afterwards means later launches skip it until reuploadVer is raised above
        // the stored value.
        if(!PlayerPrefs.HasKey(reuploadFlag) || PlayerPrefs.GetInt(reuploadFlag) < reuploadVer)
        {
            uploadStage = "ReUploading";
            await LogFilesTos3.ReUploadFiles(BGC.Users.PlayerData.GetMigrationData("PushLogs", "Organization", "Study"), reportUserName, reportRemainingFiles, "PART");
            PlayerPrefs.SetInt(reuploadFlag, reuploadVer);
        }
        uploadStage = "Uploading";
        await LogFilesTos3.MigrateFiles(BGC.Users.PlayerData.GetMigrationData("PushLogs", "Organization", "Study"), reportUserName, reportRemainingFiles, "PART");
        statusPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Filled by PreprocessAndVerifyBattery and read lazily by the enumerator RunBattery builds,
    /// because Concat enumerates this list only when iterated rather than copying it up front.
    /// </summary>
    private readonly List<BatteryStageInfo> prependedStages = new List<BatteryStageInfo>();
    /// <summary>
    /// Pushdown history of window states: RunBattery and PushWindowState push onto it, and only
    /// PopWindowState pops from it.
    /// </summary>
    private readonly Stack<WindowState> windowStack = new Stack<WindowState>();
    WindowState    currentWindowState                     = WindowState.Title;      // You can see what window we are at by looking at this variable
    /// <summary>
    /// Written by NextBatteryPhase for each conditional stage and read by GenerateBatteryStages in
    /// Running mode on the following MoveNext. RunBattery resets it to true at the start of each
    /// battery.
    /// </summary>
    bool           lastConditionalBatteryTest             = true;                   // Caching the result of the last set of conditionals, so we don't pay the cost of checking it twice when preprocessing
}
