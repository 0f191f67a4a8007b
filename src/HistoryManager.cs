/*
 * Records app events as Parse "HistoryLogs" objects in a queue and uploads them one at a time once
 * a Parse "Users" record for this device has been found or created. Init calls Initialize, which
 * starts GetUserPo, bumps a stored session counter and logs launch, first-launch or update events.
 * GetUserPo first fetches the account email into prefs, then looks users up by email and by device
 * id, saves the chosen or new record into userPO, and only then starts SendHistoryLogs. Events
 * logged earlier wait in logQueue until that happens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AM = Singleton<iOSBinding>;

using Parse;

public class HistoryManager : Singleton<HistoryManager>
{



	string filePath = string.Empty;
	public string appVersion;
	int launchCounts;
	public bool isUpdate;
	private const string FILE_NAME = "history.log";
	ParseObject userPO = null;
	/// <summary>
	/// Makes a second GetUserPo call return at once while one is already searching; it is reset on
	/// every path that finishes.
	/// </summary>
	bool isUserSearchInProgress = false;
	public int sessionID;
	/// <summary>
	/// Counts events in this process only, so EventIndex restarts at 0 on every launch.
	/// </summary>
	public int logCount = 0;
	
	/// <summary>
	/// Filled by LogEvent and drained by SendHistoryLogs, which keeps the head item in place until
	/// its save finishes.
	/// </summary>
	Queue<ParseObject> logQueue = new Queue<ParseObject>();

	public string previousVersion=string.Empty;
	
	
	public ParseObject User{get{return userPO;}}
	
	/// <summary>
	/// Runs only when the user id is positive and no email is stored yet. A decode error or a
	/// missing "email" key ends the coroutine quietly and leaves the stored email empty, so a later
	/// call tries again.
	/// </summary>
	IEnumerator GetUserEmail () {
		int userid = Singleton<UserData>.instance.userID;
		string appname =  Singleton<ConstantsManager>.instance.GetConstant("UserAuthenticationAppName");
		if (userid > 0 && BookStorePrefs.instance.GetString ("useremail") == string.Empty) {
			WWWForm param = new WWWForm ();
			param.AddField ("userid", userid.ToString());
			param.AddField ("app_name", appname);
			var www = new WWW ("http://accounts.example/wp-content/plugins/user_ext/json/info.php", param);
			yield return www;
			try {
				if(string.IsNullOrEmpty(www.error))
				{
					Hashtable result = JSON.JsonDecode(www.text) as Hashtable;
					string email = result["email"].ToString();
					BookStorePrefs.instance.SetString("useremail",email);
					BookStorePrefs.instance.Save();
				}
			} catch(Exception e) {
				yield break;
			}
		}
	}
	
	#region PARSE


	public IEnumerator GetUserPo ()
	{
		if (isUserSearchInProgress)
			yield break;
		yield return StartCoroutine (GetUserEmail ());
		AM.instance.Log ("GetUserPo start");
		isUserSearchInProgress = true;
		
		Platforms platform = PlatformsManager.sharedObject ().GetDefaultPlatform ();
		string devId = iOSBinding.instance.GetDeviceUniqueIdentifier ();
		string devName = SystemInfo.deviceName;
		string devModel = SystemInfo.deviceModel;
		string os = SystemInfo.operatingSystem;
		int ram = SystemInfo.systemMemorySize;
		string gpu = SystemInfo.graphicsDeviceVendor + " " + SystemInfo.graphicsDeviceVersion;
		int userId = UserData.instance.getUserID ();
		string userEmail = BookStorePrefs.instance.GetString ("useremail");
		// With no device id nothing is queried and SendHistoryLogs is never started, so queued
		// events stay in memory.
		if (!string.IsNullOrEmpty (devId))
		{
			int parsedUserId = 0;
			string platformSuffix = string.Empty;
			// Appending "_amazon" to platformId keeps Amazon store users apart from other users of
			// the same platform in both queries.
			if ( Unibiller.BillingPlatform == Unibill.Impl.BillingPlatform.AmazonAppstore )
			{
				platformSuffix += "_amazon";
			}
			ParseObject userWithEmail = null;
			ParseObject userWithDevId = null;
			
			if (userId > 0 && userEmail != string.Empty)
			{
				var queryUserEmail = ParseObject.GetQuery ("Users").WhereEqualTo ("platformId", platform.id + platformSuffix).WhereEqualTo ("email", userEmail);
				var queryEmailTask = queryUserEmail.FindAsync ();
				
				// Polls the task once per frame instead of blocking the main thread.
				while (!queryEmailTask.IsCompleted)
					yield return null;
				
				if (queryEmailTask.IsCompleted && !queryEmailTask.IsCanceled && !queryEmailTask.IsFaulted)
				{
					IEnumerable<ParseObject> users = queryEmailTask.Result;
					// If several records match, the last one returned is kept.
					foreach (var user in users)
					{
						userWithEmail = user;
					}
				}
			}
			
			var queryDevId = ParseObject.GetQuery ("Users").WhereEqualTo ("platformId", platform.id + platformSuffix).WhereEqualTo ("deviceId", devId);
			
			var queryDevIdTask = queryDevId.FindAsync ();
			
			while (!queryDevIdTask.IsCompleted)
				yield return null;
			
			if (queryDevIdTask.IsCompleted && !queryDevIdTask.IsCanceled && !queryDevIdTask.IsFaulted)
			{
				IEnumerable<ParseObject> users = queryDevIdTask.Result;
				foreach (var user in users)
				{
					userWithDevId = user;
				}
			}
			
			if (userWithEmail == null && userWithDevId == null)
			{
				ParseObject user = new ParseObject ("Users");
				user ["platformId"] = platform.id + platformSuffix;
				user ["deviceId"] = devId;
				user ["deviceName"] = devName;
				user ["deviceModel"] = devModel;
				user ["os"] = os;
				user ["ram"] = ram;
				user ["gpu"] = gpu;
				user ["userId"] = userId;
				user ["email"] = userEmail;
				var userSaveTask = user.SaveAsync ();
				while (!userSaveTask.IsCompleted)
					yield return null;
				
				if (userSaveTask.IsCompleted && !userSaveTask.IsCanceled && !userSaveTask.IsFaulted)
				{
					userPO = user;
					isUserSearchInProgress = false;
				}
				else
				{
					isUserSearchInProgress = false;
					yield break;
				}
			}
			else
			{
				ParseObject primaryUser = null;
				// A match by email wins over a match by device id.
				if (userWithEmail != null)
				{
					primaryUser = userWithEmail;
				}
				else
				{
					primaryUser = userWithDevId;
				}
				parsedUserId = primaryUser.Get<int> ("userId");
				// Picks the local id if it is positive, else the stored one if positive, else -1;
				// for example local 0 and stored 42 gives 42, and both 0 gives -1.
				primaryUser ["userId"] = (userId > 0)? userId : ((parsedUserId > 0) ? parsedUserId : -1);
				primaryUser ["email"] = userEmail;

				var userSaveTask = primaryUser.SaveAsync ();
				
				while (!userSaveTask.IsCompleted)
					yield return null;
				
				if (userSaveTask.IsCompleted && !userSaveTask.IsCanceled && !userSaveTask.IsFaulted)
				{
					userPO = primaryUser;
					isUserSearchInProgress = false;
				}
				else
				{
					// On a failed save userPO stays null and no upload loop starts; the reset flag
					// lets a later GetUserPo call retry.
					isUserSearchInProgress = false;
					yield break;
				}
			}
			
			// Both success paths have already cleared the flag, so this loop exits at once.
			while (isUserSearchInProgress)
			{
				yield return null;
			}
			
			StartCoroutine (SendHistoryLogs ());
			AM.instance.Log ("GetUserPo end");
		}
		else
		{
			isUserSearchInProgress = false;
		}
	}
	#endregion PARSE

	public override void Init ()
	{
		base.Init ();
		
		// Runs in builds, and in the editor only while in play mode.
		if (!Application.isEditor || Application.isPlaying)
		{
			Initialize ();
		}
	}

	private void Initialize ()
	{

		StartCoroutine (GetUserPo ());
		
		// The session id grows by one per launch: the first launch is 0, the next 1, and so on.
		if (BookStorePrefs.instance.HasKey ("HistorySessionID"))
		{
			sessionID = BookStorePrefs.instance.GetInt ("HistorySessionID");
			sessionID++;
			BookStorePrefs.instance.SetInt ("HistorySessionID", sessionID);
		}
		else
		{
			BookStorePrefs.instance.SetInt ("HistorySessionID", 0);
			sessionID = 0;
		}
		
		BookStorePrefs.instance.Save ();
		
		string folder = iOSBinding.instance.GetCachesDirectory ();
		filePath = CustomFunctions.CombinePath (new string[]{folder, FILE_NAME});
		
		appVersion = PlatformsManager.sharedObject ().GetDefaultPlatform ().bundleVersion;
		
		// No stored AppVersion means a first launch; a different stored value means an update; an
		// equal value logs neither, and isUpdate keeps its default false.
		if (!BookStorePrefs.instance.HasKey ("AppVersion") )
		{
			LogEvent ("First Launch", Hash("version", appVersion));
			isUpdate = false;
		}
		else
		{
			previousVersion = BookStorePrefs.instance.GetString ("AppVersion");
			if (previousVersion != appVersion)
			{
				LogEvent ("Update App", Hash("prev_version", previousVersion, "current_version", appVersion) );
				isUpdate = true;
			}
		}

		BookStorePrefs.instance.SetString ("AppVersion", appVersion);
		BookStorePrefs.instance.Save ();

		LogEvent ("AppLaunch", "version", appVersion);
	}
	
	/// <summary>
	/// A null args, including the null that Hash returns for an odd argument count, is replaced
	/// with an empty table. If args already holds an "eventName" key, Hashtable.Add throws.
	/// </summary>
	public static void LogEvent ( string eventName, Hashtable args = null)
	{
		if (args == null)
		{
			args =  new Hashtable ();
		}
		args.Add ("eventName", eventName);
		HistoryManager.instance.LogEvent (args);
	}
	
	public static void LogEvent ( string eventName, string key, string value )
	{
		LogEvent(eventName, Hash(key, value));
	}

	/// <summary>
	/// Each extra key becomes a Param_n/Value_n pair numbered from 1 in Hashtable enumeration
	/// order. Hash("prev_version","1.0","current_version","1.1") fills pairs 1 and 2, in either
	/// order.
	/// </summary>
	private void LogEvent (Hashtable logEvent)
	{
		int paramIndex = 1;
		ParseObject parseEvent = new ParseObject ("HistoryLogs");
		parseEvent ["EventName"] = logEvent ["eventName"].ToString();
		parseEvent ["SessionID"] = (int)sessionID;
		// Post-increment, so the first event of a launch gets index 0.
		parseEvent ["EventIndex"] = (int)logCount++;
		parseEvent ["TimeFromStart"] = (float)Time.time;
		Dictionary<string, string> mixpanelEvent = new Dictionary<string, string> ();
		foreach (string key in logEvent.Keys)
		{
			if (key != "eventName")
			{
				string param = key;
				string value = logEvent [key].ToString ();
				
				parseEvent ["Param_" + paramIndex] = key;
				parseEvent ["Value_" + paramIndex] = value;
				mixpanelEvent.Add(key, value);
				paramIndex++;
			}
		}
		
		
		logQueue.Enqueue(parseEvent);
		
	}
	
	IEnumerator SendHistoryLogs ()
	{
		
		// Waits until GetUserPo has set the user record.
		while (userPO == null)
			yield return null;
		
		while (true)
		{
			ParseObject parseEvent = null;
			
			if (logQueue.Count != 0)
			{
				parseEvent = logQueue.Peek();
			}
			
			bool isLogSended = false;
			
			if (parseEvent != null)
			{
				
				// Links every log to the user record.
				parseEvent ["User"] = userPO;
				
				// The continuation runs however the task ends, so a faulted save is still dequeued
				// and never retried.
				parseEvent.SaveAsync ().ContinueWith ((n) => {
					
					isLogSended = true;
				});				
				
				while (isLogSended == false)
				{
					yield return null;
				}
				Debug.Log ("Saved log " + parseEvent["EventName"]);
				logQueue.Dequeue();
			}
			// Yields one frame between events, so at most one save starts per frame, and the loop
			// runs for the life of the object.
			yield return null;
		}
	}

	/// <summary>
	/// Takes arguments as alternating keys and values, so Hash("a",1,"b",2) gives {a:1, b:2}. An
	/// odd count logs an error and returns null, and a repeated key makes Add throw.
	/// </summary>
	public static Hashtable Hash (params object[] args)
	{
		Hashtable hashTable = new Hashtable (args.Length / 2);
		if (args.Length % 2 != 0)
		{
			iOSBinding.instance.LogError ("HistoryManager Error: Hash requires an even number of arguments!");
			return null;
		}
	
		for (int i = 0; i < args.Length - 1; i += 2)
		{
			hashTable.Add (args [i], args [i + 1]);
		}
	
		return hashTable;
	}
}
