// Stand-in for the Java class com.appsflyer.AppsFlyerBroadcastReceiver (Parse push channels behind
// src/ParseNotificationPlugin.cs): channels and installation data are kept for this run and logged;
// no push notification arrives.
using System.Collections.Generic;
using UnityEngine;

namespace com.appsflyer
{
	public class AppsFlyerBroadcastReceiver
	{
		public static List<string> channels = new List<string>();
		public static Dictionary<string, string> installation = new Dictionary<string, string>();

		public static void SubscribeToChannel(string channel)
		{
			if (!channels.Contains(channel))
				channels.Add(channel);
			Debug.Log("Parse push: subscribed to " + channel);
		}

		public static void UnSubscribeFromChannel(string channel)
		{
			channels.Remove(channel);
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
			installation[key] = val;
			Debug.Log("Parse push: installation " + key + " = " + val);
		}
	}
}
