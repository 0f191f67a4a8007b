// Stand-in for Unity's PlayerPrefs (UnityEngine): kept in a file in persistentDataPath, read lazily,
// written on every change and on Save, so a restart on the same folder reads the values back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

		internal static void Clear()
		{
			values = null;
			loadedFrom = null;
		}

		// One entry a line: type letter (i, f, s), tab, escaped key, tab, escaped value.
		static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (values != null && loadedFrom == path)
					return values;
				values = new Dictionary<string, object>();
				loadedFrom = path;
				if (!File.Exists(path))
					return values;
				foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
				{
					string[] parts = line.Split('\t');
					if (parts.Length != 3)
						continue;
					string key = Unescape(parts[1]), text = Unescape(parts[2]);
					if (parts[0] == "i")
						values[key] = int.Parse(text, CultureInfo.InvariantCulture);
					else if (parts[0] == "f")
						values[key] = float.Parse(text, CultureInfo.InvariantCulture);
					else
						values[key] = text;
				}
				return values;
			}
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else
					sb.Append(s[i]);
			}
			return sb.ToString();
		}

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in Values)
			{
				string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
				string text = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(text)).Append('\n');
			}
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
		}

		/// <summary>
		/// Unity keeps changes in memory and writes them to disk only on Save or when the
		/// application quits, while this stub rewrites the whole file on every Set, DeleteKey and
		/// DeleteAll.
		/// </summary>
		static void Set(string key, object value)
		{
			Values[key] = value;
			Save();
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static string GetString(string key) { return GetString(key, ""); }

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
				Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}
	}
}
