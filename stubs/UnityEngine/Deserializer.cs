// Stand-in for what Unity's scene deserializer leaves in a behaviour's serialized fields: null arrays,
// lists, strings and [Serializable] objects come out empty; null object references (which a scene built
// from the host's table leaves unset) get a blank placeholder of the field's type.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Deserializer
	{
		const int PlaceholderDepth = 2;

		internal static void Fill(object target, GameObject owner, int depth, int nest)
		{
			if (nest > 6)
				return;
			for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
						continue;
					if (f.GetValue(target) != null)
						continue;
					object value = Make(f, owner, depth, nest);
					if (value != null)
						f.SetValue(target, value);
				}
			}
		}

		static object Make(FieldInfo f, GameObject owner, int depth, int nest)
		{
			Type ft = f.FieldType;
			if (ft == typeof(string))
				return "";
			if (ft.IsArray && ft.GetArrayRank() == 1)
				return Array.CreateInstance(ft.GetElementType(), 0);
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
				return Activator.CreateInstance(ft);
			if (typeof(Object).IsAssignableFrom(ft))
			{
				if (depth >= PlaceholderDepth || f.IsDefined(typeof(HideInInspector), true))
					return null;
				return Placeholder(ft, f.Name, owner, depth);
			}
			if (ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(ft) && (ft.Namespace == null || !ft.Namespace.StartsWith("System")) && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object o = Activator.CreateInstance(ft, true);
				Fill(o, owner, depth, nest + 1);
				return o;
			}
			return null;
		}

		static Object Placeholder(Type ft, string name, GameObject owner, int depth)
		{
			if (ft == typeof(Object))
				return null;
			if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
			{
				if (ft == typeof(Collider))
					ft = typeof(BoxCollider);
				else if (ft == typeof(Renderer))
					ft = typeof(MeshRenderer);
				if (ft.IsAbstract || ft.ContainsGenericParameters)
					return null;
				GameObject go = new GameObject(name);
				go.transform.SetParent(owner.transform, false);
				if (ft == typeof(GameObject))
					return go;
				Component c = go.AddComponent(ft);
				// a stand-in camera does not look at the scene (it would take taps meant for others)
				if (c is Camera)
					((Camera)c).enabled = false;
				if (c is MonoBehaviour)
					Fill(c, go, depth + 1, 0);
				return c;
			}
			if (ft == typeof(Texture))
				ft = typeof(Texture2D);
			if (ft.IsAbstract || ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				return null;
			Object asset = (Object)Activator.CreateInstance(ft, true);
			asset.name = name;
			return asset;
		}
	}
}
