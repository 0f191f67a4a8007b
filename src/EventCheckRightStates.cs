/*
 * Compares each bookObject's currentState with the rightStates entry at the same index and, when
 * all of them match, plays every active event in eventsToStart.
 */
using UnityEngine;

public class EventCheckRightStates : EventBase
{
    public BookObject[] bookObjects;
    public int[] rightStates;

    public EventBase[] eventsToStart;

    private bool isAllInRightState = false;

    protected override void OnPlay()
    {
        // The flag is reset on each play so an earlier match does not carry over, and an empty
        // bookObjects array leaves it false, so nothing starts.
        isAllInRightState = false;
        for(int i = 0; i < bookObjects.Length; i++)
        {
            if(bookObjects[i].currentState == rightStates[i])
            {
                isAllInRightState = true;
            }else
            {
                isAllInRightState = false;
                break;
            }
        }
        Singleton<iOSBinding>.instance.Log(isAllInRightState);
        if(isAllInRightState)
        {
            Singleton<iOSBinding>.instance.Log("All Wears are in right place");
            foreach(EventBase e in eventsToStart)
            {
                if(e.gameObject.activeInHierarchy)
                    e.Play();
            }
        }
    }
}
