// Stand-in for the Java class com.flurry.android.FlurryAgent behind src/FlurryAgent.cs: sessions and events
// are written to the log.
using UnityEngine;

namespace com.flurry.android
{
	public class FlurryAgent
	{
		public static void setLogLevel(int level)
		{
		}

		public static void setLogEnabled(bool enabled)
		{
		}

		public static void setLogEvents(bool enabled)
		{
		}

		public static void setCaptureUncaughtExceptions(bool capture)
		{
		}

		public static void onStartSession(object context, string apiKey)
		{
			Debug.Log("Flurry: session start (" + apiKey + ")");
		}

		public static void onEndSession(object context)
		{
			Debug.Log("Flurry: session end");
		}

		public static void logEvent(string eventId)
		{
			Debug.Log("Flurry: event " + eventId);
		}

		public static void logEvent(string eventId, bool timed)
		{
			Debug.Log("Flurry: timed event " + eventId);
		}

		public static void logEvent(string eventId, java.util.HashMap parameters)
		{
			Debug.Log("Flurry: event " + eventId + " " + parameters);
		}

		public static void logEvent(string eventId, java.util.HashMap parameters, bool timed)
		{
			Debug.Log("Flurry: timed event " + eventId + " " + parameters);
		}

		public static void endTimedEvent(string eventId)
		{
			Debug.Log("Flurry: end timed event " + eventId);
		}
	}
}
