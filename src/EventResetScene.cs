/*
 * Calls Appear with zero on each listed BookObject when played. Stopping does nothing.
 */
using UnityEngine;

public class EventResetScene : EventBase 
{
    public BookObject[] objects;

    protected override void OnPlay ()
    {
        foreach(BookObject bo in objects)
        {
            bo.Appear(0);
        }
        
    }
    
    protected override void OnStop ()
    {
    }
}
