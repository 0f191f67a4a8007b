// Stand-in for EasyTouch 3's EasyTouch: each frame it turns the touches (or mouse button 0) into the static events the app subscribes to.
// A touch picks the object under it through the main camera's ray when it goes down; moving it past a few pixels starts a drag (something
// picked) or a swipe (nothing picked); lifting it without moving is a simple tap. A hidden DontDestroyOnLoad instance is made on first use
// if no scene has one.
using System.Collections.Generic;
using UnityEngine;

public class EasyTouch : MonoBehaviour
{
	public delegate void TouchCancelHandler(Gesture gesture);
	public delegate void TouchStartHandler(Gesture gesture);
	public delegate void TouchDownHandler(Gesture gesture);
	public delegate void TouchUpHandler(Gesture gesture);
	public delegate void SimpleTapHandler(Gesture gesture);
	public delegate void DragStartHandler(Gesture gesture);
	public delegate void DragHandler(Gesture gesture);
	public delegate void DragEndHandler(Gesture gesture);
	public delegate void SwipeStartHandler(Gesture gesture);
	public delegate void SwipeEndHandler(Gesture gesture);

	static TouchCancelHandler cancel;
	static TouchStartHandler touchStart;
	static TouchDownHandler touchDown;
	static TouchUpHandler touchUp;
	static SimpleTapHandler simpleTap;
	static DragStartHandler dragStart;
	static DragHandler drag;
	static DragEndHandler dragEnd;
	static SwipeStartHandler swipeStart;
	static SwipeEndHandler swipeEnd;

	public static event TouchCancelHandler On_Cancel { add { Need(); cancel += value; } remove { cancel -= value; } }
	public static event TouchStartHandler On_TouchStart { add { Need(); touchStart += value; } remove { touchStart -= value; } }
	public static event TouchDownHandler On_TouchDown { add { Need(); touchDown += value; } remove { touchDown -= value; } }
	public static event TouchUpHandler On_TouchUp { add { Need(); touchUp += value; } remove { touchUp -= value; } }
	public static event SimpleTapHandler On_SimpleTap { add { Need(); simpleTap += value; } remove { simpleTap -= value; } }
	public static event DragStartHandler On_DragStart { add { Need(); dragStart += value; } remove { dragStart -= value; } }
	public static event DragHandler On_Drag { add { Need(); drag += value; } remove { drag -= value; } }
	public static event DragEndHandler On_DragEnd { add { Need(); dragEnd += value; } remove { dragEnd -= value; } }
	public static event SwipeStartHandler On_SwipeStart { add { Need(); swipeStart += value; } remove { swipeStart -= value; } }
	public static event SwipeEndHandler On_SwipeEnd { add { Need(); swipeEnd += value; } remove { swipeEnd -= value; } }

	const float moveThreshold = 5f;

	class Finger
	{
		public Vector2 start;
		public Vector2 last;
		public GameObject pick;
		public bool dragging;
		public bool swiping;
	}

	static EasyTouch instance;
	bool enable = true;
	Dictionary<int, Finger> fingers = new Dictionary<int, Finger>();

	public static void SetEnabled(bool enable)
	{
		Need();
		instance.enable = enable;
	}

	static void Need()
	{
		if (instance != null) return;
		GameObject go = new GameObject("EasyTouch");
		DontDestroyOnLoad(go);
		instance = go.AddComponent<EasyTouch>();
	}

	void Awake()
	{
		if (instance == null) instance = this;
	}

	// Each scene starts with touches on, as it would with the EasyTouch object placed in the scene; a scene
	// added to the current one (the parental gate) brings none and leaves them as they were.
	void OnLevelWasLoaded(int level)
	{
		if (level != Application.loadedLevel)
			return;
		enable = true;
		fingers.Clear();
	}

	void Update()
	{
		if (instance != this) return;
		if (!enable)
		{
			fingers.Clear();
			return;
		}
		if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch t = Input.GetTouch(i);
				Handle(t.fingerId, t.position, t.phase);
			}
		}
		else if (Input.GetMouseButtonDown(0))
		{
			Handle(0, Input.mousePosition, TouchPhase.Began);
		}
		else if (Input.GetMouseButtonUp(0))
		{
			Handle(0, Input.mousePosition, TouchPhase.Ended);
		}
		else if (Input.GetMouseButton(0))
		{
			Handle(0, Input.mousePosition, TouchPhase.Moved);
		}
	}

	void Handle(int id, Vector2 pos, TouchPhase phase)
	{
		Finger f;
		if (!fingers.TryGetValue(id, out f))
		{
			f = new Finger();
			f.start = f.last = pos;
			f.pick = Pick(pos);
			fingers[id] = f;
			if (touchStart != null) touchStart(Make(id, pos, f));
			if (phase == TouchPhase.Began) return;
		}
		if (phase == TouchPhase.Canceled)
		{
			fingers.Remove(id);
			if (cancel != null) cancel(Make(id, pos, f));
			return;
		}
		bool ended = phase == TouchPhase.Ended;
		if (!ended && touchDown != null) touchDown(Make(id, pos, f));
		if (!f.dragging && !f.swiping && (pos - f.start).magnitude > moveThreshold)
		{
			// The drag starts where the finger went down, so what follows it keeps the grab point.
			if (f.pick != null)
			{
				f.dragging = true;
				if (dragStart != null) dragStart(Make(id, f.start, f));
			}
			else
			{
				f.swiping = true;
				if (swipeStart != null) swipeStart(Make(id, f.start, f));
			}
		}
		if (f.dragging && pos != f.last && drag != null) drag(Make(id, pos, f));
		f.last = pos;
		if (!ended) return;
		fingers.Remove(id);
		if (f.dragging)
		{
			if (dragEnd != null) dragEnd(Make(id, pos, f));
		}
		else if (f.swiping)
		{
			if (swipeEnd != null) swipeEnd(Make(id, pos, f));
		}
		else if (simpleTap != null)
		{
			simpleTap(Make(id, pos, f));
		}
		if (touchUp != null) touchUp(Make(id, pos, f));
	}

	static Gesture Make(int id, Vector2 pos, Finger f)
	{
		Gesture g = new Gesture();
		g.fingerIndex = id;
		g.position = pos;
		g.pickObject = f.pick;
		return g;
	}

	static GameObject Pick(Vector2 pos)
	{
		Camera cam = Camera.main;
		RaycastHit hit;
		if (cam != null && Physics.Raycast(cam.ScreenPointToRay(pos), out hit)) return hit.collider.gameObject;
		return null;
	}
}
