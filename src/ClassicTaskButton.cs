/*
 * Colours a task button by its state and, during feedback, makes it flash. SetState turns a
 * flashing request into the NonCued state and keeps the chosen flash colour. Update then blends
 * between that flash colour and the current state's colour until the feedback time runs out, and
 * then switches to Disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using IntervalTasks = Theme.IntervalTasks;
using IntervalButtonState = Theme.IntervalTasks.IntervalButtonState;

public class ClassicTaskButton : PsuedoButton 
{
	#region ENGINE_REFERENCES
	Image buttonImage;
    #endregion

    /// <summary>
    /// One full flash cycle, from the flash colour to the state colour and back, takes this many
    /// seconds.
    /// </summary>
    readonly float flashDuration = 0.25f;

    IntervalButtonState flashingValue = IntervalButtonState.FlashingCorrect;

	void Awake ()
	{
	    buttonImage = GetComponent<Image>();
        if (buttonImage == null)
        {
            Debug.LogError("No Image found on object: " + gameObject.name);
        }
    }

    void Update()
    {
        if (remainingFeedbackTime > 0)
        {
            // PingPong of 8 times the remaining time over a length of 1. With 0.25 seconds left
            // the value is 0 (flash colour), and with 0.125 left it is 1 (state colour).
            float flashValue = Mathf.PingPong(2 * remainingFeedbackTime/flashDuration, 1);
            remainingFeedbackTime -= Time.deltaTime;
            if (remainingFeedbackTime < 0)
            {
                SetState(IntervalButtonState.Disabled);
            }
            else
            {
                buttonImage.color = Color.Lerp(IntervalTasks.GetStateColor(flashingValue), IntervalTasks.GetStateColor(eState), flashValue);
            }
        }
    }

    protected override void SetState(IntervalButtonState newState)
    {
        switch (newState)
        {
            case IntervalButtonState.Disabled:
            case IntervalButtonState.NonCued:
            case IntervalButtonState.Reading:
            case IntervalButtonState.Correct:
            case IntervalButtonState.Incorrect:
                buttonImage.color = IntervalTasks.GetStateColor(newState);
                break;
            case IntervalButtonState.FlashingCorrect:
            case IntervalButtonState.FlashingIncorrect:
                flashingValue = newState;
                // A flashing request is stored as NonCued, so the blend in Update runs from the
                // flash colour toward the NonCued colour.
                newState = IntervalButtonState.NonCued;
                break;
            default:
                Debug.LogError($"Unexpected PsuedoButton State: {newState}");
                break;
        }
        eState = newState;
    }
}
