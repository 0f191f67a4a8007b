/*
 * Steps bookObject.currentState through startFrame to endFrame on a coroutine, holding
 * animationDelay on startFrame and frameDelay on the others. When stopped, it restores the state
 * it found and destroys itself.
 */
using UnityEngine;
using System.Collections;

public class StateAnimate : MonoBehaviour
{
    public BookObject bookObject;

    [HideInInspector]
    public int startFrame;
    [HideInInspector]
    public int endFrame;

    public bool loop = true;
    public float animationDelay;
    public float frameDelay;

    int currentState;
    int prevState;

    bool isPlaying = false;

    public void Play()
    {
        if (bookObject == null)
            return;
        isPlaying = true;
        prevState = bookObject.currentState;
        // Run advances before it writes, so the first frame shown is startFrame + 1, or startFrame
        // when the range holds one frame.
        currentState = startFrame;
        StartCoroutine("Run");
    }

    public void Stop()
    {
        isPlaying = false;
        
        StopCoroutine("Run");
        // Restores the state saved by Play, then destroys this GameObject, so an instance plays
        // only once.
        bookObject.currentState = prevState;
        Object.Destroy(gameObject);
    }

    IEnumerator Run()
    {
        do
        {
            if (isPlaying == false)
                yield break;
            
            // Wraps within the range: with startFrame 2 and endFrame 4 (3 frames), currentState 2
            // gives 3 and 4 gives 2.
            currentState = (currentState - startFrame + 1) % (endFrame - startFrame + 1) + startFrame;
            
            bookObject.currentState = currentState;
            
            if (currentState == startFrame)
            {
                yield return new WaitForSeconds(animationDelay);
            }
            else
            {
                yield return new WaitForSeconds(frameDelay);
            }
        } while (loop);
        // Without loop, only one step is shown before Stop restores the state.
        Stop();
    }
}
