/*
 * After delay seconds, advances a BookObject to its next state, clamped to the valid range of its
 * states list, and then completes. The counter restarts at startState each time the component is
 * enabled, not from the object's own current state.
 */
using UnityEngine;

public class EventChangeStateToNext : EventBase
{
    public BookObject bo;
    public int startState;
    public float delay;

    int currentState;

    protected override void OnEnable()
    {
        base.OnEnable();
        currentState = startState;
    }

    private void ChangeState()
    {
        Singleton<iOSBinding>.instance.Log("State" + currentState);
        currentState ++;
        if(currentState < 0)
            currentState = 0;
        if(currentState >= bo.states.Count)
            currentState = bo.states.Count - 1;

        bo.currentState = currentState;
        currentState = bo.currentState;
        Complete();
    }

    protected override void OnPlay()
    {
        Invoke("ChangeState", delay);
    }
}
