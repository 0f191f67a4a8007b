/*
 * Drives an animation made of one default object and a list of alternative state objects,
 * switching between them only through opacity. InitAnimation passes each object a value for SetRQ
 * and hides every state. CurrentState shows one state and hides the rest without touching the
 * default object, while ActivateDefaultState shows or hides the default.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class BOAnimation
{
    public GKObject defaultState = null;
    public List<GKObject> states = null;

    public float stateDelay;
    public float animationDelay = 0f;

    int currentState = 0;
    public int CurrentState
    {
        get { return currentState; }
        set
        {
            // Any index outside 0..Count-1 falls back to state 0 instead of throwing. This
            // includes the -1 left by ActivateDefaultState.
            if (value >= states.Count || value < 0)
            {
                currentState = 0;
            }
            else
            {
                currentState = value;
            }
            for (int i = 0; i < states.Count; i++)
            {
                states[i].opacity = (i == currentState ? 1f : 0f);
            }
        }
    }

    public void InitAnimation(int index)
    {
        Reset();

        // Each animation index reserves a block of three values after BookObject.defaultQR. For
        // index 2, the default gets defaultQR + 7 and every state gets defaultQR + 8, so blocks of
        // different indices never overlap.
        int lastQR = BookObject.defaultQR + 1 + index * 3;

        if (defaultState != null)
        {
            defaultState.SetRQ(lastQR);
            defaultState.opacity = 1;
        }

        if (states != null)
        {
            foreach (GKObject state in states)
            {
                if (state != null)
                {
                    state.SetRQ(lastQR + 1);
                    state.opacity = 0f;
                }
            }
        }
    }

    public void ActivateDefaultState(bool activate)
    {
        if (defaultState != null)
        {
            if (activate)
            {
                defaultState.opacity = 1;
                for (int i = 0; i < states.Count; i++)
                {
                    states[i].opacity = 0;
                }
                // -1 records that no state is shown, and reading CurrentState returns it until a
                // new value is assigned.
                currentState = -1;
            }
            else
            {
                defaultState.opacity = 0;
            }
        }
    }

    protected void Reset()
    {
        currentState = 0;
    }
}
