/*
 * Sets the dragndrop flag of every listed BookObject to DNDactive when played.
 */
using UnityEngine;

public class DragndropActive : EventBase {
    public BookObject[] objects;
    public bool DNDactive;

    protected override void OnPlay ()
    {
        for(int i = 0; i < objects.Length; i++)
            objects[i].dragndrop = DNDactive;
    }
}
