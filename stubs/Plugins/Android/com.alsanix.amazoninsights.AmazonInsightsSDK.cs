// Stand-in for the Java class com.alsanix.amazoninsights.AmazonInsightsSDK behind src/AmazonInsightsSDK.cs:
// recorded events are written to the log; no A/B variations arrive.
using System.Collections.Generic;
using UnityEngine;

namespace com.alsanix.amazoninsights
{
	public class AmazonInsightsSDK
	{
		List<string> pending = new List<string>();

		public void SetPublicKey(string key)
		{
		}

		public void SetPrivateKey(string key)
		{
		}

		public void SetContext(object activity)
		{
		}

		public void SetGameObjectName(string name)
		{
		}

		public void SetGameObjectMethodName(string name)
		{
		}

		public bool setABObject2()
		{
			return true;
		}

		public void RecordEvent(string eventName)
		{
			pending.Add(eventName);
			Debug.Log("AmazonInsights: event " + eventName);
		}

		public void SubmitEvent()
		{
			if (pending.Count > 0)
				Debug.Log("AmazonInsights: submitted " + pending.Count + " events");
			pending.Clear();
		}
	}
}
