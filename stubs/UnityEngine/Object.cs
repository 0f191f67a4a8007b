// Stand-in for Unity's Object (UnityEngine): identity, Unity's null semantics for destroyed objects,
// Instantiate as a deep copy, Destroy at the end of the frame, FindObjectsOfType over live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		int instanceId = ++lastId;
		string objectName = "";
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			return this == (other as Object);
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = (object)x == null, yNull = (object)y == null;
			if (xNull && yNull)
				return true;
			if (yNull)
				return x.destroyed;
			if (xNull)
				return y.destroyed;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return (object)exists != null && !exists.destroyed;
		}

		// ---- Instantiate ----

		public static Object Instantiate(Object original)
		{
			return Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, true, position, rotation);
		}

		static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject;
			Component sourceComponent = original as Component;
			if (sourceComponent != null)
				source = sourceComponent.gameObject;
			if (source == null)
			{
				// Objects that are neither GameObjects nor components are copied shallowly with
				// MemberwiseClone, so reference fields such as lists stay shared with the
				// original. Unity instead copies such objects through serialization, so the clone
				// gets its own data.
				Object copy = (Object)original.MemberwiseClone();
				copy.instanceId = ++lastId;
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			Player.BeginDefer();
			GameObject clone;
			try
			{
				clone = CloneHierarchy(source, map);
				foreach (KeyValuePair<Object, Object> pair in map)
				{
					Component from = pair.Key as Component;
					if (from != null && !(from is Transform))
						CopyFields(from, (Component)pair.Value, map);
				}
				clone.name = source.name + "(Clone)";
				Transform t = clone.transform;
				t.localScale = source.transform.localScale;
				t.position = place ? position : source.transform.position;
				t.rotation = place ? rotation : source.transform.rotation;
			}
			finally
			{
				Player.EndDefer();
			}
			if (sourceComponent != null)
				return map[sourceComponent];
			return clone;
		}

		static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go.layer = source.layer;
			go.activeSelfValue = source.activeSelf;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components.ToArray())
			{
				if (c is Transform)
					continue;
				Component copy = go.AddComponentInternal(c.GetType());
				if (c is Behaviour)
					((Behaviour)copy).enabledValue = ((Behaviour)c).enabledValue;
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children.ToArray())
			{
				GameObject childCopy = CloneHierarchy(child.gameObject, map);
				childCopy.transform.AttachTo(go.transform);
			}
			return go;
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
		}

		// Fields are copied member-wise; references into the copied hierarchy point to the clones,
		// arrays and lists are copied, [Serializable] plain objects are copied deeply, delegates and
		// other runtime-only objects keep the new component's own initial value.
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
			{
				// Every instance field is copied, private and [NonSerialized] ones included.
				// Unity's Instantiate copies only serialized fields, so in Unity the other fields
				// of the clone keep their initial values.
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value;
					if (CopyValue(f.GetValue(from), f.FieldType, map, 0, out value))
						f.SetValue(to, value);
				}
			}
		}

		static bool CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = value;
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
				return true;
			if (value is Delegate || depth > 6)
				return false;
			if (value is Object)
			{
				Object mapped;
				if (map.TryGetValue((Object)value, out mapped))
					result = mapped;
				return true;
			}
			Type vt = value.GetType();
			if (vt.IsValueType)
				return true;
			if (vt.IsArray)
			{
				Array src = (Array)value;
				Type et = vt.GetElementType();
				Array dst = Array.CreateInstance(et, src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					object item;
					if (CopyValue(src.GetValue(i), et, map, depth + 1, out item))
						dst.SetValue(item, i);
				}
				result = dst;
				return true;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)value;
				IList dst = (IList)Activator.CreateInstance(vt);
				Type et = vt.GetGenericArguments()[0];
				foreach (object e in src)
				{
					object item;
					dst.Add(CopyValue(e, et, map, depth + 1, out item) ? item : null);
				}
				result = dst;
				return true;
			}
			if (vt.IsDefined(typeof(SerializableAttribute), false) && (vt.Namespace == null || !vt.Namespace.StartsWith("System")))
			{
				object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
				for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						object item;
						if (CopyValue(f.GetValue(value), f.FieldType, map, depth + 1, out item))
							f.SetValue(copy, item);
					}
				}
				result = copy;
				return true;
			}
			return false;
		}

		// ---- Destroy ----

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (obj == null)
				return;
			Player.QueueDestroy(obj, Time.time + t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// allowDestroyingAssets is ignored, so an asset is destroyed either way. Unity refuses
			// to destroy an asset unless this flag is true.
			if (obj == null)
				return;
			obj.DestroyNow();
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyObject(Object obj, float t)
		{
			Destroy(obj, t);
		}

		internal virtual void DestroyNow()
		{
			destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (target is Component)
				go = ((Component)target).gameObject;
			if (go != null)
				go.transform.root.gameObject.keepOnLoad = true;
		}

		// ---- Find ----

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Player.LiveObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.components)
				{
					if (type.IsInstanceOfType(c))
						found.Add(c);
				}
			}
			return found.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
				result[i] = (T)all[i];
			return result;
		}
	}
}
