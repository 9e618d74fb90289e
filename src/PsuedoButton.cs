/*
 * A response button of the interval tasks, driven by the task engine through the trial phases:
 * inter-trial interval, cueing while each interval plays, response, and feedback. A click raises
 * onClick once, and only while a response is being accepted. Subclasses show the states.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using IntervalButtonState = Theme.IntervalTasks.IntervalButtonState;

public abstract class PsuedoButton : MonoBehaviour, IPointerClickHandler
{
    public event Action onClick;

    /// <summary>
    /// Seconds of flashing left; subclasses count it down.
    /// </summary>
    protected float remainingFeedbackTime;
    protected IntervalButtonState eState;

    private bool acceptingResponse;

    protected abstract void SetState(IntervalButtonState newState);

    public void BeginITI()
    {
        acceptingResponse = false;
        remainingFeedbackTime = 0f;
        SetState(IntervalButtonState.Disabled);
    }

    /// <summary>
    /// Marks whether this button's interval is the one playing.
    /// </summary>
    public void Cue(bool cued)
    {
        SetState(cued ? IntervalButtonState.Reading : IntervalButtonState.NonCued);
    }

    public void BeginResponse(bool responsive)
    {
        acceptingResponse = responsive;
        SetState(responsive ? IntervalButtonState.NonCued : IntervalButtonState.Disabled);
    }

    public void Feedback(bool correct, float seconds)
    {
        acceptingResponse = false;
        SetState(correct ? IntervalButtonState.FlashingCorrect : IntervalButtonState.FlashingIncorrect);
        remainingFeedbackTime = seconds;
    }

    public void NoFeedback()
    {
        acceptingResponse = false;
        SetState(IntervalButtonState.Disabled);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!acceptingResponse)
        {
            return;
        }

        acceptingResponse = false;
        onClick?.Invoke();
    }
}
