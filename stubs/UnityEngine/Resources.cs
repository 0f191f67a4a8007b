// Stand-in for Unity's Resources and TextAsset (UnityEngine): prefabs the host's scene table registers
// (Player.RegisterResource), else files under Assets/Resources: text, pictures and sounds; else null.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data;

		internal TextAsset(string name, byte[] data)
		{
			this.name = name;
			this.data = data;
		}

		TextAsset() : this("", new byte[0])
		{
		}

		public string text
		{
			get
			{
				int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, skip, data.Length - skip);
			}
		}
	}

	public static class Resources
	{
		static readonly string[] textExtensions = { ".txt", ".xml", ".bytes", ".json", ".html", ".htm", ".csv", ".yaml" };
		static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
		static readonly string[] soundExtensions = { ".wav", ".ogg", ".mp3" };

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object registered = Player.LoadRegistered(path);
			if (registered != null && systemTypeInstance.IsInstanceOfType(registered))
				return registered;
			Object cached;
			string key = "file:" + path + ":" + systemTypeInstance.Name;
			if (Player.loadedResources.TryGetValue(key, out cached) && cached)
				return cached;
			Object found = FromFile(path, systemTypeInstance);
			if (found != null)
				Player.loadedResources[key] = found;
			return found;
		}

		static Object FromFile(string path, Type type)
		{
			string baseName = Path.Combine(Application.dataPath, "Resources", path);
			string dir = Path.GetDirectoryName(baseName);
			if (!Directory.Exists(dir))
				return null;
			string name = Path.GetFileName(path);
			foreach (string file in Directory.GetFiles(dir, name + ".*"))
			{
				string ext = Path.GetExtension(file).ToLowerInvariant();
				if (Path.GetFileNameWithoutExtension(file) != name)
					continue;
				Object asset = null;
				if (Array.IndexOf(textExtensions, ext) >= 0 && type.IsAssignableFrom(typeof(TextAsset)))
					asset = new TextAsset(name, File.ReadAllBytes(file));
				else if (Array.IndexOf(imageExtensions, ext) >= 0 && type.IsAssignableFrom(typeof(Texture2D)))
				{
					Texture2D tex = new Texture2D(2, 2);
					tex.LoadImage(File.ReadAllBytes(file));
					asset = tex;
				}
				else if (Array.IndexOf(soundExtensions, ext) >= 0 && type.IsAssignableFrom(typeof(AudioClip)))
					asset = AudioClip.FromBytes(name, File.ReadAllBytes(file));
				if (asset != null)
				{
					asset.name = name;
					return asset;
				}
			}
			return null;
		}

		/// <summary>
		/// The body is empty in this stub, so the asset stays in memory and in
		/// Player.loadedResources, whereas Unity unloads the asset.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		/// <summary>
		/// The operation comes back already done, with progress 1, whereas Unity unloads unused
		/// assets over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.done = true;
			op.progressValue = 1f;
			return op;
		}
	}
}
