// Stand-in for the Java classes com.alsanix.localytics.LocalyticsHelper and com.localytics.android.LocalyticsSession
// behind src/LocalyticsPlugin.cs: sessions and events are written to the log; upload sends nothing.
using UnityEngine;

namespace com.localytics.android
{
	public class LocalyticsSession
	{
		string appKey;

		/// <summary>
		/// Localytics' Android session also takes a context and stores sessions and events for
		/// upload; this one keeps only the key.
		/// </summary>
		public LocalyticsSession(string appKey)
		{
			this.appKey = appKey;
		}

		public void open()
		{
			Debug.Log("Localytics: session open (" + appKey + ")");
		}

		public void close()
		{
			Debug.Log("Localytics: session close");
		}

		public void upload()
		{
		}

		public void tagEvent(string eventName)
		{
			Debug.Log("Localytics: event " + eventName);
		}

		public void tagEvent(string eventName, java.util.HashMap attributes)
		{
			Debug.Log("Localytics: event " + eventName + " " + attributes);
		}

		public void tagScreen(string screenName)
		{
			Debug.Log("Localytics: screen " + screenName);
		}
	}
}

namespace com.alsanix.localytics
{
	public class LocalyticsHelper
	{
		public static com.localytics.android.LocalyticsSession getLocalyticsSessionWithKey(object activity, string appKey)
		{
			return new com.localytics.android.LocalyticsSession(appKey);
		}

		public static void tagCustomerValue(string eventName, string currencyCode, string value)
		{
			Debug.Log("Localytics: customer value " + eventName + " " + value + " " + currencyCode);
		}
	}
}
