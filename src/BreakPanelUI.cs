/*
 * Counts down a timed break and shows the time left as minutes and seconds. StartBreak sets up
 * each break, and Update then lowers the remaining time each frame unless paused is set. At zero
 * the break either ends by itself or turns the skip button into a Continue button. The quit and
 * skip dialogs pause the countdown while they are open and resume it when the answer is No.
 */
using System;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

public class BreakPanelUI : ModePanel
{
    /// <summary>
    /// Whole seconds last shown, so the text changes only once per second; -1 forces the next
    /// update.
    /// </summary>
    private int lastSeconds = -1;

    #region EngineReferences
    [Header("Engine References")]
    [SerializeField]
    private MenuManager menuManager;
    #endregion

    #region UIELEMENTS
    [Header("Break UI Elements")]
    [SerializeField]
    private Button quitButton;
    [SerializeField]
    private Button skipBreakButton;
    [SerializeField]
    private Text breakText;
    [SerializeField]
    private Text countDownText;
    #endregion

    private bool paused;
    private bool waitingForContinue;
    private float remainingSeconds;
    private bool automaticallyEnd;
    private bool allowSkip;

    void Awake()
    {
        quitButton.onClick.AddListener(QuitButtonPressed);
        skipBreakButton.onClick.AddListener(SkipBreakButtonPressed);
    }

    // Update is called once per frame
    void Update()
    {
        // Runs only while a break is counting and not paused.
        if (!paused && remainingSeconds > 0f)
        {
            remainingSeconds -= Time.deltaTime;
            // Example: 125.4 seconds give minutes 2 and seconds 5, shown as "2:05".
            int minutes = (int)Math.Floor(remainingSeconds/60);
            int seconds = (int)Math.Floor(remainingSeconds - 60 * minutes);
            if (seconds != lastSeconds)
            {
                // Once the time passes zero, minutes becomes -1 and seconds becomes 59, so the
                // seconds check above passes and this end branch runs.
                if (remainingSeconds > 0f)
                {
                    lastSeconds = seconds;
                    countDownText.text = minutes.ToString() + ":" + seconds.ToString("D2");
                }
                else
                {
                    lastSeconds = -1;
                    if (automaticallyEnd)
                    {
                        EndBreak();
                    }
                    else
                    {
                        WaitForContinuePress();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pauses the countdown and disables the skip button before leaving the panel.
    /// </summary>
    public void EndBreak()
    {
        skipBreakButton.interactable = false;
        paused = true;
        lastSeconds = -1;
        menuManager.PopWindowState();
    }

    /// <summary>
    /// Stops the countdown and turns the skip button into Continue; the button is shown even when
    /// skipping was not allowed.
    /// </summary>
    private void WaitForContinuePress()
    {
        paused = true;
        skipBreakButton.gameObject.SetActive(true);
        skipBreakButton.GetComponentInChildren<Text>().text = "Continue";
        waitingForContinue = true;
    }

    /// <summary>
    /// Durations under 2 seconds become 2, so a duration of 0 shows "0:02". The text is set at
    /// once, and lastSeconds matches it, so Update makes no redundant change.
    /// </summary>
    public void StartBreak(string breakText, int breakDuration, bool automaticallyEnd, bool allowSkip = true)
    {
        remainingSeconds = breakDuration;
        if (remainingSeconds < 2f)
        {
            remainingSeconds = 2f;
        }

        // Update text fields immediately so skipped breaks don't show 0:00
        int startMinutes = (int)Math.Floor(remainingSeconds / 60);
        int startSeconds = (int)Math.Floor(remainingSeconds - 60 * startMinutes);
        countDownText.text = startMinutes.ToString() + ":" + startSeconds.ToString("D2");
        lastSeconds = startSeconds;
        paused = false;
        waitingForContinue = false;

        skipBreakButton.GetComponentInChildren<Text>().text = "Skip Break";

        this.breakText.text = breakText;
        this.automaticallyEnd = automaticallyEnd;
        this.allowSkip = allowSkip;
        skipBreakButton.gameObject.SetActive(allowSkip);
        skipBreakButton.interactable = true;
    }

    #region UIEventListeners

    private void QuitButtonPressed()
    {
        paused = true;
        // Yes calls PopWindowState with true; No resumes the countdown.
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.ConfirmCancel, "Confirm Quit", "Are you sure you want to quit this battery?", response =>
        {
            switch (response)
            {
                case ModalDialog.Response.Yes:
                    menuManager.PopWindowState(true);
                    break;
                case ModalDialog.Response.No:
                    paused = false;
                    break;
                default:
                    Debug.LogError($"Unexpected ModalDialog.Response: {response}");
                    break;
            }
        });
    }

    private void SkipBreakButtonPressed()
    {
        // After the countdown ends, this button means Continue and ends the break without asking.
        if (waitingForContinue)
        {
            EndBreak();
            return;
        }
        paused = true;
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.ConfirmCancel, "Confirm Skip", "Are you sure you want to skip this break?", response =>
        {
            switch (response)
            {
                case ModalDialog.Response.Yes:
                    EndBreak();
                    break;
                case ModalDialog.Response.No:
                    paused = false;
                    break;
                default:
                    Debug.LogError($"Unexpected ModalDialog.Response: {response}");
                    break;
            }
        });
    }

    #endregion

    public override void FocusAcquired()
    {
        // No transistion logic necessary
    }

    public override void FocusLost()
    {
        // No transistion logic necessary
    }
}
