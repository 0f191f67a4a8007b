/*
 * When played, tells the linked MindClouds to fade out all of its clouds.
 */
using UnityEngine;

public class EventDisapAllClouds : EventBase
{
    public MindClouds clouds;


    protected override void OnPlay()
    {
        clouds.DisapAllClouds();
    }

    protected override void OnStop()
    {

    }
}
