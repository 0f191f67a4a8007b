// Stand-in for the Google Analytics V3 Unity plug-in: sessions and screens are written to the log, nothing is sent.
using UnityEngine;

public class GoogleAnalyticsV3
{
	public static GoogleAnalyticsV3 instance = new GoogleAnalyticsV3();

	public static GoogleAnalyticsV3 getInstance()
	{
		return instance;
	}

	public void StartSession()
	{
		Debug.Log("GoogleAnalytics: session start");
	}

	public void StopSession()
	{
		Debug.Log("GoogleAnalytics: session stop");
	}

	public void LogScreen(string title)
	{
		Debug.Log("GoogleAnalytics: screen " + title);
	}
}
