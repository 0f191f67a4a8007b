// Stand-in for Unity's Input (UnityEngine) on a touch device: touches, the mouse that the first touch
// drives, keys and the accelerometer, sampled once a frame from what Player.Touch/Tap/Key queued.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		internal int m_FingerId;
		internal Vector2 m_Position;
		internal Vector2 m_PositionDelta;
		internal TouchPhase m_Phase;

		public int fingerId { get { return m_FingerId; } }
		public Vector2 position { get { return m_Position; } }
		public Vector2 deltaPosition { get { return m_PositionDelta; } }
		public TouchPhase phase { get { return m_Phase; } }
	}

	public struct AccelerationEvent
	{
		internal Vector3 m_Acceleration;

		public Vector3 acceleration { get { return m_Acceleration; } }
	}

	public static class Input
	{
		static List<List<Touch>> queued = new List<List<Touch>>();
		static List<KeyCode> queuedKeys = new List<KeyCode>();
		static Dictionary<int, Touch> down = new Dictionary<int, Touch>();
		static Touch[] current = new Touch[0];
		static List<KeyCode> keys = new List<KeyCode>();
		static bool mouseDown, mouseHeld, mouseUp;
		static Vector3 mouse;
		static Vector3 accel = new Vector3(0f, 0f, -1f);

		public static bool multiTouchEnabled = true;

		internal static void Clear()
		{
			queued.Clear();
			queuedKeys.Clear();
			down.Clear();
			current = new Touch[0];
			keys.Clear();
			mouseDown = mouseHeld = mouseUp = false;
			mouse = Vector3.zero;
			accel = new Vector3(0f, 0f, -1f);
			multiTouchEnabled = true;
		}

		// Queues a touch event at least `ahead` frames after the next one, after any earlier event of that finger.
		internal static int Queue(int ahead, int fingerId, Vector2 position, TouchPhase phase)
		{
			int frame = ahead;
			for (int i = 0; i < queued.Count; i++)
			{
				foreach (Touch t in queued[i])
				{
					if (t.m_FingerId == fingerId && i >= frame)
						frame = i + 1;
				}
			}
			while (queued.Count <= frame)
				queued.Add(new List<Touch>());
			Touch touch = new Touch();
			touch.m_FingerId = fingerId;
			touch.m_Position = position;
			touch.m_Phase = phase;
			queued[frame].Add(touch);
			return frame;
		}

		internal static void QueueKey(KeyCode key)
		{
			queuedKeys.Add(key);
		}

		internal static void NextFrame()
		{
			List<Touch> events = queued.Count > 0 ? queued[0] : new List<Touch>();
			if (queued.Count > 0)
				queued.RemoveAt(0);
			SortedDictionary<int, Touch> frame = new SortedDictionary<int, Touch>();
			foreach (KeyValuePair<int, Touch> held in down)
			{
				Touch t = held.Value;
				t.m_Phase = TouchPhase.Stationary;
				t.m_PositionDelta = Vector2.zero;
				frame[held.Key] = t;
			}
			foreach (Touch e in events)
			{
				Touch t = e;
				Touch before;
				if (down.TryGetValue(e.m_FingerId, out before))
					t.m_PositionDelta = e.m_Position - before.m_Position;
				if (t.m_Phase == TouchPhase.Moved && t.m_PositionDelta == Vector2.zero)
					t.m_Phase = TouchPhase.Stationary;
				frame[e.m_FingerId] = t;
			}
			current = new Touch[frame.Count];
			frame.Values.CopyTo(current, 0);
			if (!multiTouchEnabled && current.Length > 1)
				current = new Touch[] { current[0] };
			down.Clear();
			foreach (Touch t in current)
			{
				if (t.m_Phase != TouchPhase.Ended && t.m_Phase != TouchPhase.Canceled)
					down[t.m_FingerId] = t;
			}
			mouseDown = mouseUp = false;
			if (current.Length > 0)
			{
				Touch first = current[0];
				mouse = new Vector3(first.m_Position.x, first.m_Position.y, 0f);
				mouseDown = first.m_Phase == TouchPhase.Began;
				mouseUp = first.m_Phase == TouchPhase.Ended || first.m_Phase == TouchPhase.Canceled;
				mouseHeld = !mouseUp;
			}
			else
				mouseHeld = false;
			keys = new List<KeyCode>(queuedKeys);
			queuedKeys.Clear();
		}

		public static Touch[] touches { get { return (Touch[])current.Clone(); } }
		public static int touchCount { get { return current.Length; } }

		public static Touch GetTouch(int index)
		{
			return current[index];
		}

		public static Vector3 mousePosition { get { return mouse; } }

		public static bool GetMouseButton(int button)
		{
			return button == 0 && mouseHeld;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && mouseDown;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && mouseUp;
		}

		// A key fed by Player.Key is down, held and released within one frame.
		public static bool GetKey(KeyCode key)
		{
			return keys.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keys.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return keys.Contains(key);
		}

		public static Vector3 acceleration
		{
			get { return accel; }
			internal set { accel = value; }
		}

		public static AccelerationEvent[] accelerationEvents
		{
			get
			{
				// There is always exactly one event here, holding the current reading. Unity lists
				// every measurement taken during the last frame, which may be several or none.
				AccelerationEvent e = new AccelerationEvent();
				e.m_Acceleration = accel;
				return new AccelerationEvent[] { e };
			}
		}
	}

	public enum KeyCode
	{
		Escape = 27
	}
}
