// Stand-in for Unity's AssetBundle (UnityEngine): the unpacked *.unity3d files hold no real art here, so
// an asset loaded from one is a blank object of the type asked for; asked for no type, the bundle's bytes
// decide: a picture gives a Texture2D, a sound an AudioClip, anything else a GameObject prefab.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		string path;
		byte[] data;
		Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		AssetBundle()
		{
		}

		public static AssetBundle CreateFromFile(string path)
		{
			if (path == null || !File.Exists(path))
				return null;
			AssetBundle bundle = new AssetBundle();
			bundle.path = path;
			bundle.name = Path.GetFileNameWithoutExtension(path);
			return bundle;
		}

		byte[] Bytes
		{
			get
			{
				if (data == null && path != null && File.Exists(path))
					data = File.ReadAllBytes(path);
				return data ?? new byte[0];
			}
		}

		public Object Load(string name)
		{
			return Load(name, null);
		}

		public Object Load(string name, Type type)
		{
			if (destroyed)
				return null;
			string key = name + ":" + (type == null ? "" : type.FullName);
			Object asset;
			if (loaded.TryGetValue(key, out asset) && asset)
				return asset;
			asset = Blank(name, type);
			loaded[key] = asset;
			return asset;
		}

		Object Blank(string name, Type type)
		{
			byte[] d = Bytes;
			int w, h;
			bool png;
			bool picture = Texture2D.ReadImageSize(d, out w, out h, out png);
			if (type == null)
			{
				if (picture)
					type = typeof(Texture2D);
				else if (d.Length > 4 && (d[0] == 'R' && d[1] == 'I' && d[2] == 'F' && d[3] == 'F' || d[0] == 'O' && d[1] == 'g' && d[2] == 'g' && d[3] == 'S' || d[0] == 'I' && d[1] == 'D' && d[2] == '3'))
					type = typeof(AudioClip);
				else
					type = typeof(GameObject);
			}
			Object asset;
			// A component type is built on a new, empty GameObject with that component added,
			// where Unity would take it from a prefab stored in the bundle.
			if (type == typeof(GameObject) || type == typeof(Object))
				asset = Player.MakeAsset(delegate { return new GameObject(name); });
			else if (typeof(Component).IsAssignableFrom(type))
				asset = Player.MakeAsset(delegate { return new GameObject(name).AddComponent(type); });
			else if (type == typeof(Texture2D) || type == typeof(Texture))
			{
				Texture2D tex = new Texture2D(8, 8);
				if (picture)
					tex.LoadImage(d);
				asset = tex;
			}
			else if (type == typeof(AudioClip))
				asset = AudioClip.FromBytes(name, d);
			else if (type == typeof(TextAsset))
				asset = new TextAsset(name, d);
			else
				asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object asset in loaded.Values)
					asset.destroyed = true;
			}
			loaded.Clear();
			destroyed = true;
		}
	}
}
