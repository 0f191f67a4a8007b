/*
 * Forwards analytics sessions and events to the Flurry Java SDK through Unity's JNI bridge, and
 * does nothing on other platforms. Init fetches the current activity and the SDK class, so on
 * Android it must run before any other call. The key passed to StartSession is kept, so
 * OnApplicationPause can end the session on pause and start it again on resume.
 */
using UnityEngine;

public class FlurryAgent : Singleton<FlurryAgent>
{
	private AndroidJavaObject mCurrentActivity;
	private AndroidJavaClass mFlurryClass;
	
	private string FLURRY_API;
	
	public override void Init()
	{
		base.Init();
		if(Application.platform == RuntimePlatform.Android)
		{
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			mCurrentActivity = player.GetStatic<AndroidJavaObject>("currentActivity");
			mFlurryClass = new AndroidJavaClass("com.flurry.android.FlurryAgent");			
		}
	}
	
	public void StartSession(string API_KEY)
	{
		// An empty key leaves the stored key unchanged and starts nothing, so a resume before any
		// session was started does nothing.
		if (string.IsNullOrEmpty(API_KEY)) return;
		
		FLURRY_API = API_KEY;
		
		if(Application.platform == RuntimePlatform.Android)
		{
			mFlurryClass.CallStatic("setLogLevel", 2);
			mFlurryClass.CallStatic("setLogEnabled",true);
			mFlurryClass.CallStatic("setLogEvents", true);
			mFlurryClass.CallStatic("setCaptureUncaughtExceptions", true);	
			mFlurryClass.CallStatic("onStartSession", mCurrentActivity, API_KEY);			
		}		
	}
	
	public void EndSession()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			mFlurryClass.CallStatic("onEndSession", mCurrentActivity);
		}		
	}
	
	public void LogEvent(string eventId, bool timed = false )
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			// When timed is set, an extra true argument is passed, which selects the SDK's timed
			// overload; such events are closed with EndTimedEvent.
			if(!timed)
				mFlurryClass.CallStatic("logEvent", eventId);
			else
				mFlurryClass.CallStatic("logEvent", eventId, true);
		}		
	}
	
	public void LogEvent(string eventId, string key, string value, bool timed = false )
	{	
		if(Application.platform == RuntimePlatform.Android)
		{
	    	using (AndroidJavaObject JHashMap = new AndroidJavaObject("java.util.HashMap")) 
			{
        		// put is called through raw JNI with both arguments as Java strings, which builds
        		// a map holding one key/value entry.
        		System.IntPtr HashMapinst = AndroidJNIHelper.GetMethodID(JHashMap.GetRawClass(), "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
				object[] args = new object[2];              
				// The Java map keeps its own references to the strings, so these wrappers can be
				// disposed before the event is logged.
				using (AndroidJavaObject JKey = new AndroidJavaObject("java.lang.String", key)) 
				{
					using (AndroidJavaObject JValue = new AndroidJavaObject("java.lang.String", value)) 
					{               
						args[0] = JKey;
						args[1] = JValue;
						AndroidJNI.CallObjectMethod(JHashMap.GetRawObject(), HashMapinst, AndroidJNIHelper.CreateJNIArgArray(args));
					}
				}
				if(!timed)
					mFlurryClass.CallStatic("logEvent", eventId, JHashMap);
				else
					mFlurryClass.CallStatic("logEvent", eventId, JHashMap, true);
			}
		}
	}
	
	public void EndTimedEvent(string eventId)
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			mFlurryClass.CallStatic("endTimedEvent", eventId);
		}
	}
	
	void OnApplicationPause(bool pauseStatus) {
		if(Application.platform == RuntimePlatform.Android)
		{
			if(pauseStatus)
				EndSession();
			else
				StartSession(FLURRY_API);
		}
	}
}
