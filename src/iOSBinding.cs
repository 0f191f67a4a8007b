/*
 * Platform helper singleton whose Init keeps the screen from sleeping. Several device, pasteboard
 * and sync methods return fixed values or do nothing, while logging, random numbers, connectivity
 * checks and cache paths call Unity or Android Java classes.
 */
using UnityEngine;

public class iOSBinding : Singleton<iOSBinding> {
	
	public bool enableLogging = false;
	
	public override	void Init ()
	{
		base.Init();
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	
	public string GetDeviceUniqueIdentifier()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}
	
	//////////////
	//iOS
	//
	public bool canOpenUrl( string url )
	{
		return false;
	}
	
	public void disableAllTouches()
	{
		GKTouchManager.DisableAllTouches();
	}
	
	public void enableAllTouches()
	{
		GKTouchManager.EnableAllTouches();
	}
	
	public bool LowResolution()
	{
		return false;
	}
	
	public bool isRetina()
	{
		return false;
	}
	
	public bool isIPhone()
	{
		return false;
	}

	public int getRandom(int fr, int to)
	{
		// The integer overload of Random.Range excludes the upper bound, so getRandom(1, 4)
		// returns 1, 2 or 3.
		return Random.Range(fr, to);
	}
	
	public string getDeviceLang()
	{
		return "ru";
	}

	public void Log (object logString)
	{
		// With enableLogging false, LogWarning and LogError output is dropped as well, since both
		// route through this method.
		if (!enableLogging)
						return;
		if (Application.platform == RuntimePlatform.Android) {
			// On Android, the text goes to a Java logging class through JNI; on other platforms it
			// goes to Debug.Log.
			AndroidJavaClass jniLog = new AndroidJavaClass ("com.alsanix.log.GalsarelLog");
			jniLog.CallStatic ("LogDebug", logString.ToString ());
		} else
			Debug.Log (logString);
	
	}
	//////////////
	//Past Boards
	//
	
	public void writeCoinsToPastBoard( int _coins, string _books )
	{
	}
	
	public int readCoinsFromPastBoard()
	{
		return -1;
	}
	
	public string readBooksFromPastBoard()
	{
		return string.Empty;
	}
	
	//////////////
	//Social
	//
	public bool hasInternetConnection()
	{
		bool hasInternet = true;
		// In the editor the answer is always true. On an Android player a Java class is called;
		// other players use Unity's reachability.
		if (!Application.isEditor && Application.platform == RuntimePlatform.Android) {
			AndroidJavaClass internet = new AndroidJavaClass ("com.dorvitia.utils.ConnectionDetector");
			hasInternet = internet.CallStatic<bool> ("isConnectingToInternet");
		} else if (!Application.isEditor) {
			hasInternet = Application.internetReachability != NetworkReachability.NotReachable;
		}
		return hasInternet;
	}
	
	public void SyncBooks(string bookNames)
	{
	}
	
	public void SyncCoins(int coins)
	{
	}

	public void LogWarning(string log)
	{
		Log("Warning: " + log);
	}
	
	public void LogError(string log)
	{
		
		Log("Error: " + log);
	}	
	
	public string GetCachesDirectory ()
	{
		// On iOS the cache directory is temporaryCachePath, and every other platform uses
		// persistentDataPath. UpdateManager builds its per-language folder under this path.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
			return Application.temporaryCachePath;
			
		return Application.persistentDataPath;
	}
	public void OnDestroy()
	{
	}
		
}
