/*
 * When played, starts eventsToStart only if every EventDragedToPlace in eventsToCheck reports
 * isPlayed, and skips any listener whose object is inactive.
 */
using UnityEngine;

public class EventCheckDragedEvents : EventBase
{
    public EventDragedToPlace[] eventsToCheck;
    public EventBase[] eventsToStart;

    [HideInInspector]
    public bool isPlayed = false;

    protected override void OnEnable()
    {
        isPlayed = false;
        base.OnEnable();
    }

    protected override void OnPlay()
    {
        // On an inactive object the event stops at once instead of checking.
        if (!gameObject.activeInHierarchy)
        {
            Stop(false);
            return;
        }
        // The flag ends true only when each check passed. With an empty eventsToCheck it keeps its
        // previous value, which is false right after enabling.
        for(int i = 0; i < eventsToCheck.Length; i++)
        {
            if(eventsToCheck[i].isPlayed)
            {
                isPlayed = true;
            }else
            {
                isPlayed = false;
                break;
            }
        }
        if(isPlayed)
        {
            Singleton<iOSBinding>.instance.Log("All played in " + gameObject.name);
            foreach(EventBase e in eventsToStart)
            {
                if(e.gameObject.activeInHierarchy)
                    e.Play();
            }
        }
    }
}
