/*
 * Scrolls a banner panel vertically with EasyTouch drags on the first finger, keeping its world y
 * between 0 and 6. A drag moves the panel while keeping the grab offset. On release the panel is
 * tweened back if it is out of range, or gets an inertial scroll from Update if the drag took 0.2
 * s or less. Open slides the panel to y 0, and a tap on `back` slides it to y -15. Gesture
 * handlers are added in OnEnable and removed in OnDisable.
 */
using UnityEngine;

public class Banner : MonoBehaviour 
{
	public GKObject banner;
	public GKObject back;
	
	public GKObject preschool;
	public GKObject preschool_lite;
	public GKObject pingvi;
	public GKObject solitaire;
	public GKObject dl;
	
	private Transform cachedTransform;
	
	/// <summary>
	/// Difference between the panel and the touch point at drag start, so the panel does not jump
	/// under the finger.
	/// </summary>
	private Vector3 offset;
	/// <summary>
	/// Set to the start time at drag start and turned into the drag duration at drag end.
	/// </summary>
	private float moveTime;
	/// <summary>
	/// Holds the start y at drag start and the distance dragged at drag end.
	/// </summary>
	private float deltaY;
	
	private float moveLength;
	/// <summary>
	/// step and stepIndex drive the inertial scroll in Update.
	/// </summary>
	private float step;
	private int stepIndex;
	private bool scroll;
	
	private void OnEnable()
	{
		cachedTransform = transform;
		
		EasyTouch.On_TouchStart += new EasyTouch.TouchStartHandler(On_TouchStart);
		EasyTouch.On_TouchUp += new EasyTouch.TouchUpHandler(On_TouchUp);
		EasyTouch.On_SimpleTap += new EasyTouch.SimpleTapHandler(On_SimpleTap);
        EasyTouch.On_DragStart += new EasyTouch.DragStartHandler(On_DragStart);
        EasyTouch.On_Drag += new EasyTouch.DragHandler(On_Drag);
        EasyTouch.On_DragEnd += new EasyTouch.DragEndHandler(On_DragEnd);
		EasyTouch.On_SwipeStart += new EasyTouch.SwipeStartHandler(On_SwipeStart);
		EasyTouch.On_SwipeEnd += new EasyTouch.SwipeEndHandler(On_SwipeEnd);
		
		back.onTap += (GKBase a, int b) => 
		{
			Close();
		};
	}

	private void OnDisable()
	{
		// A new delegate for the same method is removed correctly, because C# delegate equality
		// compares the target and the method.
		EasyTouch.On_TouchStart -= new EasyTouch.TouchStartHandler(On_TouchStart);
		EasyTouch.On_TouchUp -= new EasyTouch.TouchUpHandler(On_TouchUp);
		EasyTouch.On_SimpleTap -= new EasyTouch.SimpleTapHandler(On_SimpleTap);
        EasyTouch.On_DragStart -= new EasyTouch.DragStartHandler(On_DragStart);
        EasyTouch.On_Drag -= new EasyTouch.DragHandler(On_Drag);
        EasyTouch.On_DragEnd -= new EasyTouch.DragEndHandler(On_DragEnd);
		EasyTouch.On_SwipeStart -= new EasyTouch.SwipeStartHandler(On_SwipeStart);
		EasyTouch.On_SwipeEnd -= new EasyTouch.SwipeEndHandler(On_SwipeEnd);
	}	
	
	private void On_SimpleTap (Gesture gesture)
	{
	}
	
	private void On_TouchStart(Gesture gesture)
	{
		// Any new touch cancels an inertial scroll that is still running.
		scroll = false;
	}
	
	private void On_TouchUp(Gesture gesture)
	{
		
	}
	
	private void On_SwipeEnd(Gesture gesture)
	{
		Singleton<iOSBinding>.instance.Log("On_SwipeEnd");
	}
	
	private void On_SwipeStart(Gesture gesture)
	{
		Singleton<iOSBinding>.instance.Log("On_SwipeStart");
	}
	
	private void On_DragStart(Gesture gesture)
	{
		if (gesture.pickObject != null && gesture.fingerIndex == 0)
		{
			moveTime = Time.time;
			deltaY = cachedTransform.position.y;
			iTween.Stop(gameObject);
			offset = cachedTransform.position - gesture.GetTouchToWordlPoint(-0.1f);
		}
	}
	
	private void On_DragEnd(Gesture gesture)
	{
		if (gesture.pickObject == null || gesture.fingerIndex != 0)
		{
			return;
		}
		moveTime = Time.time - moveTime;
		deltaY = cachedTransform.position.y - deltaY;
		if (cachedTransform.position.y < 0)
		{
			iTween.MoveTo(cachedTransform.gameObject, iTween.Hash("time", 0.5f, "y", 0));
		}
		else if (cachedTransform.position.y > 6)
		{
			iTween.MoveTo(cachedTransform.gameObject, iTween.Hash("time", 0.5f, "y", 6f));
		}
		else if (moveTime <= 0.2f)
		{
			Singleton<iOSBinding>.instance.Log("deltaY = "+deltaY+" moveTime = "+moveTime+"\t\t"+(deltaY/moveTime/15));
			
			// Example: deltaY 3 over 0.2 s gives moveLength 3 / 0.2 / 3 = 5 and step 5 / 120.
			// Update moves step*15, step*14, down to step*1, and those factors sum to 120, so the
			// total travel is moveLength.
			moveLength = deltaY/moveTime/3;
			step = moveLength/120;
			stepIndex = 15;
			scroll = true;
		}
	}
	
	private void On_Drag(Gesture gesture)
	{
		if (gesture.pickObject != null && gesture.fingerIndex == 0)
		{
			// Only y follows the finger; x and z stay as they are.
			cachedTransform.position = new Vector3(cachedTransform.position.x, gesture.GetTouchToWordlPoint(-0.1f).y + offset.y, cachedTransform.position.z);
		}
	}
	
	public void Open()
	{
		// The panel is activated before the tween so it is visible while it slides in.
		CustomFunctions.SetActiveRecursively(gameObject, true);
		iTween.MoveTo(gameObject, iTween.Hash("time", 0.5f, "y", 0));
	}
	
	private void Close()
	{
		transform.localScale = new Vector3(1.0f,1.0f,1.0f);
		iTween.MoveTo(gameObject, iTween.Hash("time", 0.5f, "y", -15));
	}
	
	private void Update()
	{
		if (scroll)
		{
			// If the next step would pass 6 or 0, the panel is pinned at that bound and scrolling
			// ends.
			if (cachedTransform.position.y + step*stepIndex > 6)
			{
				cachedTransform.position = new Vector3(cachedTransform.position.x, 6, cachedTransform.position.z);
				scroll = false;
				return;
			}
			
			if (cachedTransform.position.y + step*stepIndex < 0)
			{
				cachedTransform.position = new Vector3(cachedTransform.position.x, 0, cachedTransform.position.z);
				scroll = false;
				return;
			}
			
			cachedTransform.position = new Vector3(cachedTransform.position.x, cachedTransform.position.y + step*stepIndex, cachedTransform.position.z);
			
			stepIndex--;
			
			if (stepIndex == 0)
			{
				scroll = false;
			}
		}
	}
}
