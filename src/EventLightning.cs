/*
 * Plays a flash sequence with two overlay objects. blackPixel fades in over blackTime. Then the
 * Run coroutine pulses whitePixel lightCount times, up to 0.6 opacity and back, whiteTime each
 * way. Meanwhile a second tween fades blackPixel out after a delay equal to the whole pulse run.
 * Each object is deactivated when its last fade completes.
 */
using UnityEngine;
using System.Collections;

public class EventLightning : EventBase
{
    public GKObject whitePixel;
    public GKObject blackPixel;
    public float blackTime;
    public float whiteTime;
    public float delay;
    public int lightCount = 1;

    protected override void OnPlay()
    {
        blackPixel.opacity = 0.0f;
        whitePixel.opacity = 0.0f;
        CustomFunctions.SetActiveRecursively(whitePixel.gameObject, true);
        CustomFunctions.SetActiveRecursively(blackPixel.gameObject, true);
        // Example: blackTime 0.5, whiteTime 0.2 and lightCount 3 give 0.5*2 + 3*0.2*2 = 2.2
        // seconds.
        time = blackTime * 2.0f + lightCount * whiteTime * 2.0f;

        Tween.OpacityTo(
            blackPixel, "time", blackTime, "to", 1.0f, "oncomplete", (TweenCallback)delegate
            {
                StartCoroutine("Run");
                Tween.OpacityTo(blackPixel, "time", blackTime, "delay", lightCount * whiteTime * 2.0f, "to", 0, "oncomplete", (TweenCallback)delegate
                {
                    CustomFunctions.SetActiveRecursively(blackPixel.gameObject, false);
                });
            }
        );
        
    }

    IEnumerator Run()
    {
        while (true)
        {
            for (int i = 0; i < lightCount; i++)
            {
                Tween.OpacityTo(
                    whitePixel, "time", whiteTime, "to", 0.6f, "oncomplete", (TweenCallback)delegate
                    {
                        Tween.OpacityTo(whitePixel, "time", whiteTime, "to", 0, "oncomplete", (TweenCallback)delegate
                        {
                            if (i == lightCount - 1)
                            {
                                CustomFunctions.SetActiveRecursively(whitePixel.gameObject, false);
                            }
                        });
                    }
                );                
                // Waiting whiteTime * 2 lets each pulse fade in and out before the next one
                // starts.
                yield return new WaitForSeconds(whiteTime * 2.0f);
            }
            yield break;
        }
    }
}
