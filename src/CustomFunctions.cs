using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Reflection;

public static class CustomFunctions
{
	/// <summary>
	/// Sets the object and every child under it active or inactive.
	/// </summary>
	public static void SetActiveRecursively(GameObject go, bool state)
	{
		go.SetActive(state);
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++)
			SetActiveRecursively(t.GetChild(i).gameObject, state);
	}

	public static string CombinePath(params string[] parts)
	{
		string path = string.Empty;
		foreach (string part in parts)
			path = Path.Combine(path, part);
		return path;
	}

	public static IEnumerator GlowIn(float time, GKObject obj)
	{
		return Glow(time, obj, 0f, 1f);
	}

	public static IEnumerator GlowOut(float time, GKObject obj)
	{
		return Glow(time, obj, 1f, 0f);
	}

	// Sine-eased fade of the opacity; stops if the object is destroyed on the way.
	static IEnumerator Glow(float time, GKObject obj, float from, float to)
	{
		float _time = 0f;
		while (_time <= time)
		{
			if (obj == null)
				yield break;
			obj.opacity = Mathf.Lerp(from, to, Mathf.Sin(_time / time * Mathf.PI * 0.5f));
			_time += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Asks Android's package manager; a package it has no launch intent for counts as not installed.
	/// </summary>
	public static bool IsAppInstalled(string packageName)
	{
		if (Application.platform != RuntimePlatform.Android || string.IsNullOrEmpty(packageName))
			return false;
		try
		{
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
			return packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", packageName) != null;
		}
		catch (Exception e)
		{
			Debug.Log("IsAppInstalled " + packageName + ": " + e.Message);
			return false;
		}
	}

	/// <summary>
	/// Reads a PNG file into a new texture; a relative path is taken under the caches folder of the
	/// current language, like the asset bundles. A missing file gives null.
	/// </summary>
	public static Texture2D LoadPNG(string path, TextureFormat format, int width, int height)
	{
		if (!Path.IsPathRooted(path))
			path = CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage, path);
		if (!File.Exists(path))
		{
			Debug.Log("LoadPNG: file not found " + path);
			return null;
		}
		Texture2D texture = new Texture2D(width, height, format, false);
		texture.LoadImage(File.ReadAllBytes(path));
		return texture;
	}

	/// <summary>
	/// A copy of the text object in the same place under the same parent, showing the given text.
	/// </summary>
	public static GKText CloneGkText(GKText source, string text)
	{
		GameObject go = UnityEngine.Object.Instantiate(source.gameObject) as GameObject;
		go.name = source.gameObject.name;
		go.transform.parent = source.transform.parent;
		go.transform.localPosition = source.transform.localPosition;
		go.transform.localRotation = source.transform.localRotation;
		go.transform.localScale = source.transform.localScale;
		GKText clone = go.GetComponent<GKText>();
		clone.text = text;
		clone.ForceUpdateMesh();
		return clone;
	}

	// Locale keys for the word after a number, in the three Russian plural forms.
	public static string GetDaysWithCase(int days)
	{
		return "main_days" + PluralSuffix(days);
	}

	public static string GetFriendsWithCase(int friends)
	{
		return "main_friends" + PluralSuffix(friends);
	}

	// 1, 21, 31 ... "_one"; 2-4, 22-24 ... "_few"; 0, 5-20, 25-30 ... "_many".
	static string PluralSuffix(int n)
	{
		n = Math.Abs(n) % 100;
		if (n >= 11 && n <= 14)
			return "_many";
		n %= 10;
		if (n == 1)
			return "_one";
		if (n >= 2 && n <= 4)
			return "_few";
		return "_many";
	}

	/// <summary>
	/// The StringValue given to an enum value, or its name if it has none.
	/// </summary>
	public static string EnumStringValue(Enum value)
	{
		FieldInfo field = value.GetType().GetField(value.ToString());
		StringValueAttribute[] attrs = (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
		return attrs.Length > 0 ? attrs[0].value : value.ToString();
	}

	/// <summary>
	/// Archives of asset bundles are built per platform; their names end with the platform's suffix.
	/// </summary>
	public static string GetRightSuffix(AssetType type)
	{
		if (Application.platform == RuntimePlatform.Android)
			return "_android";
		if (Application.platform == RuntimePlatform.IPhonePlayer)
			return "_ios";
		return string.Empty;
	}
}
