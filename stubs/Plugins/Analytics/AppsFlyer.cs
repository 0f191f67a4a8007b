// Stand-in for the AppsFlyer Unity plug-in: every call is written to the log, nothing is sent.
using UnityEngine;

public static class AppsFlyer
{
	static void Write(string line)
	{
		Debug.Log("AppsFlyer: " + line);
	}

	public static void init()
	{
		Write("init");
	}

	public static void setAppID(string appleAppId)
	{
		Write("setAppID " + appleAppId);
	}

	public static void setAppsFlyerKey(string key)
	{
		// The plug-in keeps the developer key for its reports, but this stub only writes it to the
		// log.
		Write("setAppsFlyerKey " + key);
	}

	public static void setCurrencyCode(string currencyCode)
	{
		Write("setCurrencyCode " + currencyCode);
	}

	public static void setCustomerUserID(string customerUserID)
	{
		Write("setCustomerUserID " + customerUserID);
	}

	public static void trackAppLaunch()
	{
		Write("trackAppLaunch");
	}

	public static void trackEvent(string eventName)
	{
		Write("trackEvent " + eventName);
	}

	public static void trackEvent(string eventName, string eventValue)
	{
		Write("trackEvent " + eventName + " = " + eventValue);
	}
}
