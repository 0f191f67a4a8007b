/*
 * Bridges Localytics analytics to its Android Java helper through JNI; on other platforms, the
 * session and tagging calls do nothing. StartSession creates the session and sets isInit, and
 * every later call checks that flag, so calls made before it do nothing. Every tagged event or
 * screen is followed by an immediate upload.
 */
using System;
using UnityEngine;

public class LocalyticsPlugin : Singleton<LocalyticsPlugin>
{
    private AndroidJavaClass localyticsHelperClass;
    private AndroidJavaObject localyticsSession;
    private AndroidJavaClass jc;
    private AndroidJavaObject currentActivity;
    /// <summary>
    /// Set only by StartSession on Android, and it guards every other call.
    /// </summary>
    private bool isInit;

    public override void Init()
    {
        base.Init();
    }

    public void StartSession(string appKey)
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            
            localyticsHelperClass = new AndroidJavaClass("com.alsanix.localytics.LocalyticsHelper");
            isInit = true;
            jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            // The helper needs the current Unity activity, read from UnityPlayer.currentActivity,
            // to build a session with the app key.
            currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");

            localyticsSession = localyticsHelperClass.CallStatic<AndroidJavaObject>("getLocalyticsSessionWithKey", currentActivity, appKey);

            
            // Opens the session and uploads right away, as if the app had just resumed.
            OnApplicationPause(false);
        }
    }
    /// <summary>
    /// Unity calls this on pause and resume: pausing closes the session and resuming opens it, and
    /// both upload.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (!isInit) return;
        if(Application.platform == RuntimePlatform.Android)
        {
            if (pauseStatus)
            {
                localyticsSession.Call("close");
			}
            else
            {
                localyticsSession.Call("open");
			}
            localyticsSession.Call("upload");
        }
    }

    public void tagEvent(string eventName)
    {
        if (!isInit) return;
        if(Application.platform == RuntimePlatform.Android)
        {
            localyticsSession.Call("tagEvent", eventName);
            localyticsSession.Call("upload");
        }
    }

    public void tagEvent(string eventName, string key, string value)
    {
        if (!isInit) return;
        if(Application.platform == RuntimePlatform.Android)
        {
            // The attribute map is a java.util.HashMap filled through a raw JNI put. The returned
            // previous value and the argument array are freed by hand, and the map is disposed
            // after the event is tagged.
            using (AndroidJavaObject map = new AndroidJavaObject("java.util.HashMap")) {
                IntPtr putMethod = AndroidJNIHelper.GetMethodID(map.GetRawClass(), "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
                object[] putArgs = new object[]{key, value};
                jvalue[] jniArgs = AndroidJNIHelper.CreateJNIArgArray(putArgs);
                IntPtr previous = AndroidJNI.CallObjectMethod(map.GetRawObject(), putMethod, jniArgs);
                if (previous != IntPtr.Zero) AndroidJNI.DeleteLocalRef(previous);
                AndroidJNIHelper.DeleteJNIArgArray(putArgs, jniArgs);
                localyticsSession.Call("tagEvent", eventName, map);
                localyticsSession.Call("upload");
            }
        }
    }

    public void tagEvent(string eventName, int customerValueIncrease)
    {
        if (!isInit) return;
        if(Application.platform == RuntimePlatform.Android)
        {
            // Customer value is always sent as USD, with the amount converted to a string, so 5
            // becomes "5".
            string csCode = "USD";

            localyticsHelperClass.CallStatic("tagCustomerValue", eventName, csCode, customerValueIncrease.ToString());
            localyticsSession.Call("upload");
        }
    }

    public void tagScreen(string screenName)
    {
        if (!isInit) return;
        if(Application.platform == RuntimePlatform.Android)
        {
            localyticsSession.Call("tagScreen", screenName);
            localyticsSession.Call("upload");
        }
    }
}
