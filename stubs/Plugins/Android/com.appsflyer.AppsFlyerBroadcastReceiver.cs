// Stand-in for the Java class com.appsflyer.AppsFlyerBroadcastReceiver (Parse push channels behind
// src/ParseNotificationPlugin.cs): subscriptions and installation data are logged; no push notification arrives.
using UnityEngine;

namespace com.appsflyer
{
	public class AppsFlyerBroadcastReceiver
	{
		public static void SubscribeToChannel(string channel)
		{
			Debug.Log("Parse push: subscribed to " + channel);
		}

		public static void UnSubscribeFromChannel(string channel)
		{
			Debug.Log("Parse push: unsubscribed from " + channel);
		}

		public static string GetNotificationMessage()
		{
			return string.Empty;
		}

		public static void RemoveNotificationMessage()
		{
		}

		public static void SaveInstallationData(string key, string val)
		{
			Debug.Log("Parse push: installation " + key + " = " + val);
		}
	}
}
