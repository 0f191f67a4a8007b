// Stand-in for NGUI's clickable widgets (UIWidgetContainer, UIButtonColor, UIButton, UIToggle, UIToggledObjects, UIEventTrigger) and for the part of UICamera that
// turns a tap into a click: a hidden runner casts each camera's ray at the touch (or mouse) position and clicks the object pressed and released.
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour
{
	protected virtual void OnEnable()
	{
		UIClickRunner.Ensure();
	}

	internal virtual void Click()
	{
	}
}

public class UIButtonColor : UIWidgetContainer
{
	public GameObject tweenTarget;
}

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	string mNormalSprite;

	// Shows the new sprite on the button's sprite (the tween target, else the button itself).
	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			UISprite sprite = (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UISprite>();
			if (sprite != null) sprite.spriteName = value;
		}
	}

	internal override void Click()
	{
		if (enabled) EventDelegate.Execute(onClick);
	}
}

// Toggles of one group (not 0) act as radio buttons: a tap checks this one and unchecks the others.
public class UIToggle : UIWidgetContainer
{
	public static UIToggle current;
	public int group;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool mValue;

	public bool value
	{
		get { return mValue; }
		set
		{
			if (mValue == value) return;
			mValue = value;
			if (value && group != 0)
			{
				foreach (UIToggle other in FindObjectsOfType<UIToggle>())
					if (other != this && other.group == group) other.value = false;
			}
			UIToggle previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}

	internal override void Click()
	{
		if (enabled) value = group != 0 || !value;
	}
}

// Shows the listed objects while the toggle on the same object is checked.
public class UIToggledObjects : MonoBehaviour
{
	public List<GameObject> activate = new List<GameObject>();

	void Awake()
	{
		GetComponent<UIToggle>().onChange.Add(new EventDelegate(Toggle));
	}

	public void Toggle()
	{
		foreach (GameObject go in activate)
			if (go != null) go.SetActive(UIToggle.current.value);
	}
}

public class UIEventTrigger : UIWidgetContainer
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	internal override void Click()
	{
		if (enabled) EventDelegate.Execute(onClick);
	}
}

class UIClickRunner : MonoBehaviour
{
	static UIClickRunner instance;
	GameObject pressed;

	public static void Ensure()
	{
		if (instance != null) return;
		GameObject go = new GameObject("_NGUIClickRunner");
		Object.DontDestroyOnLoad(go);
		instance = go.AddComponent<UIClickRunner>();
	}

	void Update()
	{
		Vector3 pos;
		bool down, up;
		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			pos = touch.position;
			down = touch.phase == TouchPhase.Began;
			up = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
		}
		else
		{
			pos = Input.mousePosition;
			down = Input.GetMouseButtonDown(0);
			up = Input.GetMouseButtonUp(0);
		}
		if (down) pressed = Pick(pos);
		if (up)
		{
			GameObject released = Pick(pos);
			if (released != null && released == pressed)
			{
				UIWidgetContainer[] clickables = released.GetComponents<UIWidgetContainer>();
				for (int i = 0; i < clickables.Length; i++) clickables[i].Click();
			}
			pressed = null;
		}
	}

	// The nearest collider under the position, through the cameras from the highest depth down, that holds a clickable widget.
	static GameObject Pick(Vector3 pos)
	{
		List<Camera> cams = new List<Camera>(Camera.allCameras);
		cams.Sort(delegate(Camera a, Camera b) { return b.depth.CompareTo(a.depth); });
		foreach (Camera cam in cams)
		{
			RaycastHit hit;
			if (!Physics.Raycast(cam.ScreenPointToRay(pos), out hit)) continue;
			GameObject go = hit.collider.gameObject;
			if (go.GetComponent<UIWidgetContainer>() != null) return go;
		}
		return null;
	}
}
