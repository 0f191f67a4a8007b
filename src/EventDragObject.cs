/*
 * Drag-and-drop puzzle. On play it enables dragging on its objects and subscribes CheckPositions
 * to their drop event. CheckPositions snaps a dropped object to a free place and updates slot
 * occupancy in the static notFree table. The event completes when the two ids in replaceObjects
 * sit in each other's former places. notFree maps each place index to an occupant id, with -1
 * marking the free place, and is reset with num on enable.
 */
using UnityEngine;

public class EventDragObject : EventBase {

	public EventBase[] wrongPlaceSet;
	public BookObject[] objects;
	public Vector3[] places; 
	public float delta;
	public int[] replaceObjects = new int[2];
	public int drIndex;
	private int index; 
	private int[] newPlaces = new int[2];
	public ArrayOfObjects[] childObjects;
	private bool selected;
	public static bool acc = true;
	/// <summary>
	/// Default layout: places 0 to 2 hold ids 0 to 2, place 3 is free, place 4 holds id 3.
	/// </summary>
	public static int[] notFree = new int[]{ 0, 1, 2, -1, 3 };
	public static int num = 0;
	
	protected override void OnPlay()
	{
		for(int i=0; i<objects.Length; i++)
			objects[i].initialPosition = objects[i].transform.position;
		// With replaceObjects {0,3} and the default table, newPlaces becomes {4,0}, the places
		// where id 3 and id 0 start.
		for(int i=0; i<notFree.Length; i++)
			if(replaceObjects[1] == notFree[i])
			{
				newPlaces[0] = i;
				break;
			}
		for(int i=0; i<notFree.Length; i++)
			if(replaceObjects[0] == notFree[i])
			{
				newPlaces[1] = i;
				break;
			}
		for(int i = 0; i<objects.Length; i++)
			objects[i].dragndrop = true;
		for(int i=0; i<objects.Length; i++)
		{
			objects[i].onDropEvent += CheckPositions;
			objects[i].dragObject = true;
			objects[i].dragIndex = drIndex;
			// childObjects runs parallel to objects; children get consecutive drag indices right
			// after drIndex.
			for (int j=0; j<childObjects[i].array.Length; j++)
			{
				childObjects[i].array[j].dragIndex = drIndex + j + 1;
			}
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		num = 0;
		notFree = new int[]{ 0, 1, 2, -1, 3 };
	}

	protected override void OnStop()
	{
		for(int i=0; i<objects.Length; i++)
			objects[i].onDropEvent -= CheckPositions;
		for (int i=0; i<objects.Length; i++)
			objects[i].dragndrop = false;
	}
	
	public Vector3 CheckPositions(BookObject bookOb, Vector3 initPos)
	{
		Singleton<iOSBinding>.instance.Log(replaceObjects[0] + "\t" + replaceObjects[1]);
		// selected is set once any listed object drops and is not cleared here.
		for(int i=0; i<objects.Length; i++)
			if(bookOb == objects[i])
			{
				selected = true;
				break;
			}
		// index is the first place within delta of the drag start; with none, it keeps its
		// previous value.
		for(int i=0; i<places.Length; i++)
			if(Vector2.Distance(new Vector2(initPos.x, initPos.y),new Vector2(places[i].x, places[i].y)) <= delta)
			{
				index = i;
				break;
			}
		if(selected)
		{
			for(int i=0; i<places.Length; i++)
			{
				// A drop within delta of the free place moves the occupant id there and frees the
				// origin; a drop back onto the origin changes nothing.
				if(Vector2.Distance(new Vector2(bookOb.transform.position.x, bookOb.transform.position.y),new Vector2(places[i].x, places[i].y)) <= delta 
				   && notFree[i] == -1)
				{
					if(i != index)
					{
						notFree[i] = notFree[index];
						notFree[index] = -1;
						if(notFree[newPlaces[0]] == replaceObjects[0] && notFree[newPlaces[1]] == replaceObjects[1])
						{
							num ++;
							Complete();
						}
					}
					return places[i];
				}
				else
					if(Vector2.Distance(new Vector2(bookOb.transform.position.x, bookOb.transform.position.y),new Vector2(places[i].x, places[i].y)) <= delta 
					   && notFree[i] != -1 && Vector3.Distance(places[i], initPos) > delta)
				{
					Singleton<iOSBinding>.instance.Log("Is not free! " + notFree[i]);
					wrongPlaceSet[notFree[i]].Play();
				}
			}
		}
		// Any other drop snaps back to the origin place.
		if(selected)
			return places[index];
		return initPos;
	}
}
