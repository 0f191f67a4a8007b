// Stand-in for GameKit's GKTouchManager: a hidden DontDestroyOnLoad runner that turns each frame's touches
// (or mouse button 0) into the GKBase finger events through the camera's ray and the collider, and steps Tween.
using System.Collections.Generic;
using UnityEngine;

public class GKTouchManager : MonoBehaviour
{
	class Finger
	{
		public GKBase target;
		public Camera camera;
		public Vector3 downWorld;
		public float depth;
	}

	static GKTouchManager current;
	internal readonly List<Tween.Job> tweens = new List<Tween.Job>();
	readonly Dictionary<int, Finger> fingers = new Dictionary<int, Finger>();
	bool touchesEnabled = true;
	Vector3 lastMouse;

	// The runner of this world; a fresh world (all objects destroyed) gets a fresh one.
	internal static GKTouchManager Ensure()
	{
		if (current == null)
		{
			GameObject go = new GameObject("GKTouchManager");
			DontDestroyOnLoad(go);
			current = go.AddComponent<GKTouchManager>();
		}
		return current;
	}

	public static void DisableAllTouches()
	{
		Ensure().touchesEnabled = false;
		current.fingers.Clear();
	}

	public static void EnableAllTouches()
	{
		Ensure().touchesEnabled = true;
	}

	void Update()
	{
		if (touchesEnabled)
		{
			Touch[] touches = Input.touches;
			if (touches.Length > 0)
			{
				foreach (Touch t in touches)
					Handle(t.fingerId, t.position, t.phase);
			}
			else
			{
				Vector3 m = Input.mousePosition;
				if (Input.GetMouseButtonDown(0))
					Handle(0, m, TouchPhase.Began);
				else if (Input.GetMouseButtonUp(0))
					Handle(0, m, TouchPhase.Ended);
				else if (Input.GetMouseButton(0))
					Handle(0, m, m != lastMouse ? TouchPhase.Moved : TouchPhase.Stationary);
				lastMouse = m;
			}
		}
		Tween.Advance(tweens);
	}

	// Began: finger down on the element hit. Moved: drag while it stays on it, finger out when it
	// leaves. Ended: finger up on the element under it, and a tap when that is where it went down.
	void Handle(int id, Vector2 position, TouchPhase phase)
	{
		Finger f;
		fingers.TryGetValue(id, out f);
		if (f != null && (f.target == null || !f.target.gameObject.activeInHierarchy))
		{
			fingers.Remove(id);
			f = null;
		}
		if (phase == TouchPhase.Began)
		{
			Camera cam;
			GKBase hit = Pick(position, out cam);
			if (hit == null)
				return;
			f = new Finger();
			f.target = hit;
			f.camera = cam;
			f.depth = cam.WorldToScreenPoint(hit.transform.position).z;
			f.downWorld = cam.ScreenToWorldPoint(new Vector3(position.x, position.y, f.depth));
			fingers[id] = f;
			if (hit.onFingerDown != null)
				hit.onFingerDown(hit);
		}
		else if (phase == TouchPhase.Moved || phase == TouchPhase.Stationary)
		{
			if (f == null)
				return;
			if (!OnTarget(f, position))
			{
				fingers.Remove(id);
				if (f.target.onFingerOut != null)
					f.target.onFingerOut(f.target);
			}
			else if (phase == TouchPhase.Moved && f.target.onDrag != null)
			{
				Vector3 delta = f.camera.ScreenToWorldPoint(new Vector3(position.x, position.y, f.depth)) - f.downWorld;
				f.target.onDrag(id, f.target, new Vector2(delta.x, delta.y));
			}
		}
		else
		{
			fingers.Remove(id);
			Camera cam;
			GKBase hit = phase == TouchPhase.Ended ? Pick(position, out cam) : null;
			if (hit != null && (f == null || hit != f.target) && hit.onFingerUp != null)
				hit.onFingerUp(hit);
			if (f == null)
				return;
			if (phase == TouchPhase.Ended && OnTarget(f, position))
			{
				if (f.target.onFingerUp != null)
					f.target.onFingerUp(f.target);
				f.target.OnTap(id);
			}
			else if (f.target.onFingerOut != null)
				f.target.onFingerOut(f.target);
		}
	}

	// The finger stays on its element while the ray still meets that element's collider, even
	// when something (such as the button's pressed picture) now lies in front of it.
	static bool OnTarget(Finger f, Vector2 position)
	{
		Collider c = f.target.GetComponent<Collider>();
		RaycastHit hit;
		return c != null && c.enabled && c.Raycast(f.camera.ScreenPointToRay(new Vector3(position.x, position.y, 0f)), out hit, Mathf.Infinity);
	}

	// The enabled GKBase whose collider is the nearest hit along a camera's ray within its clipping
	// planes: Camera.main's first, then the other enabled cameras', front-most (highest depth) first.
	static GKBase Pick(Vector2 position, out Camera cam)
	{
		List<Camera> cams = new List<Camera>();
		if (Camera.main != null)
			cams.Add(Camera.main);
		Camera[] all = Camera.allCameras;
		System.Array.Sort(all, delegate(Camera a, Camera b) { return b.depth.CompareTo(a.depth); });
		foreach (Camera c in all)
			if (c != Camera.main)
				cams.Add(c);
		foreach (Camera c in cams)
		{
			RaycastHit hit = new RaycastHit();
			foreach (RaycastHit h in Physics.RaycastAll(c.ScreenPointToRay(new Vector3(position.x, position.y, 0f)), c.farClipPlane - c.nearClipPlane))
				if (hit.collider == null || h.distance < hit.distance)
					hit = h;
			if (hit.collider == null)
				continue;
			GKBase gk = hit.collider.gameObject.GetComponent<GKBase>();
			if (gk != null && gk.enabled)
			{
				cam = c;
				return gk;
			}
		}
		cam = null;
		return null;
	}
}
