// Stand-in for Unity's LayerMask, ScriptableObject, GUISkin, GUI, Handheld, SystemInfo, TouchScreenKeyboard and SleepTimeout (UnityEngine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public struct LayerMask
	{
		// Unity's built-in layers; the project's own layers (its TagManager is not shipped) get the free user slots 8..31 as they are first named.
		static readonly List<string> names = new List<string>(new string[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" });

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			lock (names)
			{
				int i = names.IndexOf(layerName);
				if (i < 0 && names.Count < 32)
				{
					names.Add(layerName);
					i = names.Count - 1;
				}
				return i;
			}
		}
	}

	public class ScriptableObject : Object
	{
	}

	public sealed class GUISkin : ScriptableObject
	{
	}

	// Immediate-mode GUI: there is no display and no GUI event, so a control reports no change.
	public class GUI
	{
		public static GUISkin skin { get; set; }

		public static void Label(Rect position, string text)
		{
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			return Mathf.Clamp(value, Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue));
		}
	}

	// The device's busy spinner and vibrator; nothing to show here.
	public class Handheld
	{
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style)
		{
		}

		public static void StartActivityIndicator()
		{
		}

		public static void StopActivityIndicator()
		{
		}
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	// Facts about this machine, as the player would report them.
	public sealed class SystemInfo
	{
		static string uniqueId;

		public static string deviceUniqueIdentifier
		{
			get
			{
				if (uniqueId == null)
				{
					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					uniqueId = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return uniqueId;
			}
		}

		public static string deviceName { get { return Environment.MachineName; } }

		public static string deviceModel
		{
			get
			{
				string f = "/sys/devices/virtual/dmi/id/product_name";
				string model = File.Exists(f) ? File.ReadAllText(f).Trim() : "";
				return model.Length > 0 ? model : RuntimeInformation.OSArchitecture.ToString();
			}
		}

		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
		// No graphics device: Unity's null renderer.
		public static string graphicsDeviceVendor { get { return "n/a"; } }
		public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
	}

	// The on-screen keyboard: opened active with the given text; text comes only from the code (or a test) setting it.
	public sealed class TouchScreenKeyboard
	{
		public string text { get; set; }
		public bool active { get; set; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure)
		{
			TouchScreenKeyboard k = new TouchScreenKeyboard();
			k.text = text ?? "";
			k.active = true;
			return k;
		}
	}
}
