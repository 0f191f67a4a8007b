// Stand-in for Unity's GameObject (UnityEngine): components, activation with Unity's messages, tag,
// layer, lookup by name/path/tag, primitives (no renderer draws them).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool keepOnLoad;
		internal bool isAsset;
		string tagValue = "Untagged";
		Transform transformValue;

		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			isAsset = Player.assetDepth > 0;
			transformValue = (Transform)AddComponentInternal(typeof(Transform));
			Player.Register(this);
		}

		public Transform transform { get { return transformValue; } }
		public GameObject gameObject { get { return this; } }

		public string tag
		{
			get { return tagValue; }
			// Any string is kept as the tag here. Unity throws instead when the tag is not defined
			// in the project's tag list.
			set { tagValue = value; }
		}

		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || !activeSelfValue)
					return false;
				Transform p = transformValue.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfValue || destroyed)
				return;
			List<GameObject> subtree = new List<GameObject>();
			List<bool> before = new List<bool>();
			transformValue.CollectActive(subtree, before);
			activeSelfValue = value;
			Player.ApplyActivation(subtree, before);
		}

		public void SetActiveRecursively(bool state)
		{
			foreach (Transform child in transformValue.children.ToArray())
				child.gameObject.SetActiveRecursively(state);
			SetActive(state);
		}

		// ---- components ----

		internal Component AddComponentInternal(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObjectValue = this;
			components.Add(c);
			if (c is MonoBehaviour)
				Player.AddBehaviour((MonoBehaviour)c);
			return c;
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform))
				return transformValue;
			foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				RequireComponent r = (RequireComponent)a;
				foreach (Type need in new Type[] { r.m_Type0, r.m_Type1, r.m_Type2 })
				{
					if (need != null && GetComponent(need) == null)
						AddComponent(need);
				}
			}
			Component c = AddComponentInternal(componentType);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
				Player.Activated(b);
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
					return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T && !c.destroyed)
					return (T)(object)c;
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in components)
			{
				if (c is T && !c.destroyed)
					found.Add((T)(object)c);
			}
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}

		void Collect<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in components)
			{
				if (c is T && !c.destroyed)
					found.Add((T)(object)c);
			}
			foreach (Transform child in transformValue.children)
				child.gameObject.Collect(found, includeInactive);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		// ---- messages ----

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			if (activeInHierarchy)
			{
				foreach (Component c in components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && !b.destroyed)
						any |= Player.Send(b, methodName, value, true);
				}
			}
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- lookup ----

		public static GameObject Find(string name)
		{
			if (name.IndexOf('/') >= 0)
			{
				bool rooted = name.StartsWith("/");
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string first = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in Player.LiveObjects())
				{
					if (go.name != first || (rooted && go.transform.parent != null))
						continue;
					Transform t = slash < 0 ? go.transform : go.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy)
						return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in Player.LiveObjects())
			{
				if (go.name == name && go.activeInHierarchy)
					return go;
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// An unknown tag simply finds nothing here. Unity's tag search throws when the tag is not
		/// defined in the project, and that also covers FindGameObjectWithTag, which goes through
		/// this method.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Player.LiveObjects())
			{
				if (go.tagValue == tag && go.activeInHierarchy)
					found.Add(go);
			}
			return found.ToArray();
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = new Mesh();
			mesh.name = type.ToString();
			float h = 0.5f;
			if (type == PrimitiveType.Quad)
			{
				mesh.vertices = new Vector3[] { new Vector3(-h, -h, 0f), new Vector3(h, h, 0f), new Vector3(h, -h, 0f), new Vector3(-h, h, 0f) };
				mesh.uv = new Vector2[] { new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 1f) };
				mesh.triangles = new int[] { 0, 1, 2, 1, 0, 3 };
			}
			else
			{
				// Every shape other than the quad gets only two opposite corners of a unit box and
				// no triangles. Unity builds full meshes instead. Only the bounds stand in for the
				// shape, and they span one unit on each axis even for the capsule and cylinder,
				// which are two units tall in Unity, and for the plane, which is ten units wide
				// there.
				mesh.vertices = new Vector3[] { new Vector3(-h, -h, -h), new Vector3(h, h, h) };
			}
			mesh.RecalculateBounds();
			go.AddComponent<MeshFilter>().mesh = mesh;
			Material material = new Material(Shader.Find("Diffuse"));
			material.name = "Default-Diffuse";
			// The sphere, capsule and cylinder get a MeshCollider below. Unity gives them a
			// SphereCollider or a CapsuleCollider.
			go.AddComponent<MeshRenderer>().sharedMaterial = material;
			// Unity 4's quad came with a box collider (LevelScroller and AlertOffer size it).
			if (type == PrimitiveType.Cube || type == PrimitiveType.Quad)
				go.AddComponent<BoxCollider>();
			else
				go.AddComponent<MeshCollider>().sharedMesh = mesh;
			return go;
		}

		internal override void DestroyNow()
		{
			if (!destroyed)
				Player.DestroyGameObject(this);
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
