/*
 * Runs runnigEvents one step at a time, but a step counts only when played by the matching sender:
 * step n accepts only senderEvents[n]. A matching play starts runnigEvents[n], cancels pending
 * hints and schedules incrementEvent after delays[n], with a minimum of 0.1 seconds.
 * incrementEvent advances the step and schedules the next step's hint after its hintsDelay. With
 * loop set, the step index wraps by the number of senders. isPlaying is cleared before every
 * return.
 */
using UnityEngine;

public class EventOrderSequence : EventBase
{
    public EventBase[] senderEvents;
    public EventBase[] runnigEvents;
    public EventBase[] hintEvents;
    public float[] hintsDelay;
    public float[] delays;
    bool currentEventsRunning = false;

    public bool loop = false;
    private int currentEvent = 0;

    protected override void OnEnable()
    {
        base.OnEnable();
        Reset();
        // hintsDelay needs an entry at each index where hintEvents does, and delays needs one for
        // every step that is played.
        if(hintEvents.Length > currentEvent && !currentEventsRunning && hintEvents[currentEvent] != null)
        {
            Invoke("PlayHint", hintsDelay[currentEvent]);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        CancelInvoke();
        CancelInvoke("PlayHint");
    }

    void PlayHint()
    {
        if(hintEvents.Length > currentEvent && hintEvents[currentEvent] != null)
            hintEvents[currentEvent].Play();
    }

    public void Reset()
    {
        currentEvent = 0;
        currentEventsRunning = false;
    }

    protected override void OnPlay()
    {
        if (loop)
        {
            currentEvent = currentEvent % senderEvents.Length;
            isPlaying = false;
        }

        if (senderEvents.Length > currentEvent && runnigEvents.Length > currentEvent)
        {
            if(senderEvents[currentEvent] != sender)
            {
                isPlaying = false;
                return;
            }
            runnigEvents[currentEvent].sender = this;
            runnigEvents[currentEvent].Play();
            currentEventsRunning = true;
            CancelInvoke();
            CancelInvoke("PlayHint");
            // Example: a delays entry of 0.05 still waits 0.1 seconds, while 2 waits 2 seconds.
            if(delays[currentEvent] > 0.1f)
                Invoke("incrementEvent", delays[currentEvent]);
            else
                Invoke("incrementEvent", 0.1f);
        }
        isPlaying = false;
    }

    protected void incrementEvent()
    {
        currentEvent++;
        currentEventsRunning = false;
        if(hintEvents.Length > currentEvent && !currentEventsRunning && hintEvents[currentEvent] != null)
        {
            Invoke("PlayHint", hintsDelay[currentEvent]);
        }
    }

    protected override void OnStop()
    {
        CancelInvoke("PlayHint");
        CancelInvoke();
    }
}
