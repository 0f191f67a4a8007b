/*
 * Fades out one cloud by index. Choosing the rightAnswer index fades out every cloud instead, and
 * the tail goes with the right one.
 */
using UnityEngine;

public class EventDisapCloud : EventBase
{
    public int cloudIndex;
    public MindClouds clouds;

    protected override void OnPlay()
    {
        if (cloudIndex == clouds.rightAnswer)
        {
            clouds.DisapAllClouds();
        }else
        {
            clouds.DisapCloud(cloudIndex, 0f);
        }
    }

    protected override void OnStop()
    {

    }
}
