using System;

// Lets the inspector hold an array of object arrays (EventDragObject.childObjects).
[Serializable]
public class ArrayOfObjects
{
	public BookObject[] array;
}
