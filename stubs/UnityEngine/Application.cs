// Stand-in for Unity's Application (UnityEngine) as the Android player: paths, scene loading through
// the host's scene table (Player), OpenURL and Quit written to the log.
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Platform, isEditor and internetReachability are fixed here. OpenURL only logs, and Quit only
	/// logs and sets quitPending, where Unity opens the URL and ends the player.
	/// </summary>
	public static class Application
	{
		internal static bool quitPending;
		static int frameRate = -1;

		internal static void ResetState()
		{
			quitPending = false;
			frameRate = -1;
		}

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static string dataPath
		{
			get
			{
				Player.Ensure();
				return Player.dataPath;
			}
		}

		public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }

		public static string persistentDataPath
		{
			get
			{
				Player.Ensure();
				return Player.persistentDataPath;
			}
		}

		public static string temporaryCachePath
		{
			get
			{
				string path = Path.Combine(persistentDataPath, "cache");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static int targetFrameRate
		{
			get { return frameRate; }
			set { frameRate = value; }
		}

		public static int loadedLevel { get { return Player.loadedLevel; } }

		public static void LoadLevel(string name)
		{
			Player.RequestLoad(name, false, false);
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			return Player.RequestLoad(name, false, true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			return Player.RequestLoad(name, true, true);
		}

		public static void OpenURL(string url)
		{
			Player.Log("OpenURL " + url);
		}

		public static void Quit()
		{
			Player.Log("Application.Quit");
			quitPending = true;
		}
	}
}
