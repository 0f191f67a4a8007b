// Stand-in for Unity's Component, Behaviour and MonoBehaviour (UnityEngine): the component side of the
// object model, the Unity 4 shortcuts, coroutines, Invoke and messages (run by Player's frame loop).
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectValue;

		public GameObject gameObject { get { return gameObjectValue; } }
		public Transform transform { get { return gameObjectValue != null ? gameObjectValue.transform : null; } }

		public override string name
		{
			get { return gameObjectValue != null ? gameObjectValue.name : base.name; }
			set
			{
				if (gameObjectValue != null)
					gameObjectValue.name = value;
				else
					base.name = value;
			}
		}

		public string tag
		{
			get { return gameObject.tag; }
			set { gameObject.tag = value; }
		}

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }

		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			if (this is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			Player.DestroyComponent(this);
		}
	}

	public class Behaviour : Component
	{
		internal bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (value == enabledValue)
					return;
				enabledValue = value;
				MonoBehaviour b = this as MonoBehaviour;
				if (b != null && b.awoken && gameObjectValue != null && gameObjectValue.activeInHierarchy && !destroyed)
					Player.Send(b, value ? "OnEnable" : "OnDisable", null, false);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return enabledValue && gameObjectValue != null && gameObjectValue.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public static void print(object message)
		{
			Debug.Log(message);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Player.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			IEnumerator routine = Player.Call(this, methodName, null, false) as IEnumerator;
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Player.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Player.StopCoroutines(this, routine, null);
		}

		public void StopCoroutine(string methodName)
		{
			Player.StopCoroutines(this, null, methodName);
		}

		public void StopAllCoroutines()
		{
			Player.StopCoroutines(this, null, null);
		}

		public void Invoke(string methodName, float time)
		{
			Player.AddInvoke(this, methodName, time);
		}

		public void CancelInvoke()
		{
			Player.CancelInvoke(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			Player.CancelInvoke(this, methodName);
		}
	}
}
