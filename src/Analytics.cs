/*
 * Forwards analytics calls to several third-party services, chosen per call by AnalyticsType bit
 * flags, and to HistoryManager. Init sets IsActive to true, and that setter reads keys from
 * ConstantsManager, caches the SDK instances, starts a session for each service whose keys are
 * present and logs a SESSION_LAUNCH event. Every public method returns at once while the flag is
 * off. Each flag is tested on its own, so one call can reach several services. Flags a method does
 * not support only produce a Debug error. The pause and quit hooks flush Amazon events, stop or
 * restart the GA session and switch the screen sleep timeout.
 */
using UnityEngine;
using System;

public class Analytics : Singleton<Analytics>
{
	/// <summary>
	/// SDK handles filled in by the IsActive setter and used by the logging methods and the pause
	/// and quit hooks; they stay null until the setter first runs with true.
	/// </summary>
	private LocalyticsPlugin localyticsInstance;
	private AmazonInsightsSDK amazonSDKInstance;
	private HistoryManager historyInstanse;
	private GoogleAnalyticsV3 gaInstance;
	
	/// <summary>
	/// Gate checked first by every public method and Unity callback; while false, calls are
	/// silently dropped.
	/// </summary>
	bool isAnalyticsActive = false;
	/// <summary>
	/// Sent with purchases in LogPurchase's HISTORY branch; changed only through SetCurrencyCode.
	/// </summary>
	string currencyCode = "USD";
	string custumerID = string.Empty;
	
	public bool IsActive 
	{ 
		get
		{
			return isAnalyticsActive;	
		}
		// Setting false only clears the flag and stops nothing. Each assignment of true repeats
		// the whole start-up, including another SESSION_LAUNCH event.
		set
		{
			// The flag must be set before the LogEvent call below, because LogEvent returns early
			// while it is false.
			isAnalyticsActive = value;
			if (isAnalyticsActive)
			{
				string localyticsKey = ConstantsManager.instance.GetConstant("LOCALYTICS_APP_KEY");
				string appsFlyerKey = ConstantsManager.instance.GetConstant("AppsFlyerKey");
				string appleID = ConstantsManager.instance.GetConstant("AppleID");
                string amazonPublicKey = ConstantsManager.instance.GetConstant("AmazonPublicKey");
                string amazonPrivateKey = ConstantsManager.instance.GetConstant("AmazonPrivateKey");
				
				localyticsInstance = LocalyticsPlugin.instance;
				amazonSDKInstance = AmazonInsightsSDK.instance;
				historyInstanse = HistoryManager.instance;
				
				// An empty or missing constant skips that service's start-up. Later calls still
				// route to the cached instance if their flag is passed.
				if (!string.IsNullOrEmpty(localyticsKey)) 
				{
					localyticsInstance.StartSession(localyticsKey);
				}
				
				if (!string.IsNullOrEmpty(appsFlyerKey)) {
					AppsFlyer.init();
					AppsFlyer.setAppsFlyerKey(appsFlyerKey);
					
					// The Apple ID is passed to AppsFlyer only when running as an iOS player.
					if (Application.platform == RuntimePlatform.IPhonePlayer) 
					{
						AppsFlyer.setAppID(appleID);
					}
				}
				
				// Amazon is initialised only when both the public and the private key are present.
				if(!string.IsNullOrEmpty(amazonPublicKey) && !string.IsNullOrEmpty(amazonPrivateKey)) 
				{
					AmazonInsightsSDK.instance.Initialize(amazonPublicKey, amazonPrivateKey, true, true);
				}				
				
				gaInstance = GoogleAnalyticsV3.getInstance();			
				
				Debug.Log("GoogleAnalytics instance is " + (gaInstance != null));

				// GoogleAnalyticsV3.getInstance may return null, so every use of gaInstance in
				// this class is null-checked.
				if (gaInstance != null)
				{
					gaInstance.StartSession();
				}
				
				// The launch event goes to Localytics and History only; the session ID comes from
				// HistoryManager.
				LogEvent("SESSION_LAUNCH", "sessionID",historyInstanse.sessionID.ToString(), AnalyticsType.LOCALYTICS | AnalyticsType.GA);
				
				string appVersion = PlatformsManager.sharedObject().GetDefaultPlatform().bundleVersion;
			}
		}
	}
	
	/// <summary>
	/// Activates analytics as part of the singleton's initialisation.
	/// </summary>
	public override void Init()
	{
		base.Init();
		
		IsActive = true;	
	}
	
#region Public API
	/// <summary>
	/// A flag is matched with (sendTo &amp; X) == X, so passing LOCALYTICS | HISTORY tags the event
	/// in Localytics and then logs it to HistoryManager with no data.
	/// </summary>
	public void LogEvent(string eventName, AnalyticsType sendTo, bool timed = false)
	{
		if (!isAnalyticsActive)
		{
			return;
		}
		
		// All services share one try block, so an exception from one service skips every service
		// checked after it. The exception is logged, not rethrown.
		try 
		{
			if ((sendTo & AnalyticsType.LOCALYTICS) == AnalyticsType.LOCALYTICS)
			{
				localyticsInstance.tagEvent(eventName);
			}
			if ((sendTo & AnalyticsType.AMAZON) == AnalyticsType.AMAZON) 
			{
				amazonSDKInstance.RecordEvent(eventName);
			}
			if ((sendTo & AnalyticsType.APPSFLYER) == AnalyticsType.APPSFLYER) 
			{
				AppsFlyer.trackEvent(eventName);
			}
			if ((sendTo & AnalyticsType.GA) == AnalyticsType.GA) 
			{
			}
			if ((sendTo & AnalyticsType.HISTORY) == AnalyticsType.HISTORY)
			{
				HistoryManager.LogEvent(eventName, null);
			}
		}
		catch (Exception ex)
		{
			iOSBinding.instance.Log(ex);
		}
	}
	
	/// <summary>
	/// Only Localytics and History receive the key and value. History gets them combined by
	/// HistoryManager.Hash, and the other flags just log a warning or error.
	/// </summary>
	public void LogEvent(string eventName, string key, string value, AnalyticsType sendTo, bool timed = false) 
	{
		if (!isAnalyticsActive)
		{
			return;
		}
		
		try 
		{
			if ((sendTo & AnalyticsType.LOCALYTICS) == AnalyticsType.LOCALYTICS)
			{
				localyticsInstance.tagEvent(eventName, key, value);
			}
			if ((sendTo & AnalyticsType.AMAZON) == AnalyticsType.AMAZON) 
			{
				Debug.LogError("Invalid LogEvent(string eventName, string key, string value) signature for amazoninsights");
			}
			if ((sendTo & AnalyticsType.APPSFLYER) == AnalyticsType.APPSFLYER) 
			{
				Debug.LogError("Invalid LogEvent(string eventName, string key, string value) signature for appsflyer");
			}
			if ((sendTo & AnalyticsType.GA) == AnalyticsType.GA) 
			{
				Debug.LogWarning("Invalid LogEvent(string eventName, string key, string value) signature for GA");
			}
			if ((sendTo & AnalyticsType.HISTORY) == AnalyticsType.HISTORY)
			{
				HistoryManager.LogEvent(eventName, HistoryManager.Hash(key, value));
			}
		}
		catch (Exception ex)
		{
			iOSBinding.instance.Log(ex);
		}
	}
		
	/// <summary>
	/// Localytics receives the amount in hundredths, floored: 2.5 becomes 250, and 0.015 becomes
	/// 1.5, floored to 1.
	/// </summary>
	public void LogPurchase(string eventName, float customerValueIncrease, AnalyticsType sendTo) 
	{
		if (!isAnalyticsActive)
		{
			return;
		}
		
		try 
		{	
			if ((sendTo & AnalyticsType.FLURRY) == AnalyticsType.FLURRY)
			{
				Debug.LogError("Invalid LogPurchase(string eventName, int customerValueIncrease) signature for flurry");
			}	
			if ((sendTo & AnalyticsType.LOCALYTICS) == AnalyticsType.LOCALYTICS)
			{
				localyticsInstance.tagEvent(eventName, Mathf.FloorToInt(customerValueIncrease * 100f));
			}
			if ((sendTo & AnalyticsType.AMAZON) == AnalyticsType.AMAZON) 
			{
				Debug.LogError("Invalid LogPurchase(string eventName, int customerValueIncrease) signature for amazoninsights");
			}
			if ((sendTo & AnalyticsType.APPSFLYER) == AnalyticsType.APPSFLYER) 
			{
				// AppsFlyer always gets the fixed event name "purchase" with the amount as text;
				// eventName is not sent there.
				AppsFlyer.trackEvent("purchase", customerValueIncrease.ToString());
			}
			if ((sendTo & AnalyticsType.GA) == AnalyticsType.GA) 
			{
				Debug.LogError("Invalid LogPurchase(string eventName, int customerValueIncrease) signature for GA");
			}
			if ((sendTo & AnalyticsType.HISTORY) == AnalyticsType.HISTORY)
			{
				// History also ignores eventName: it logs "Purchase" with the current currency
				// code and the amount.
				HistoryManager.LogEvent("Purchase", HistoryManager.Hash(currencyCode,customerValueIncrease));
			}
		}
		catch (Exception ex)
		{
			iOSBinding.instance.Log(ex);
		}
	}
	
	public void LogScreen(string screenName, AnalyticsType sendTo) 
	{
		if (!isAnalyticsActive)
		{
			return;
		}
		
		try 
		{	
			if ((sendTo & AnalyticsType.FLURRY) == AnalyticsType.FLURRY)
			{
				Debug.LogError("Invalid LogScreen(string screenName) signature for flurry");
			}	
			if ((sendTo & AnalyticsType.LOCALYTICS) == AnalyticsType.LOCALYTICS)
			{
				localyticsInstance.tagScreen(screenName);
			}
			if ((sendTo & AnalyticsType.AMAZON) == AnalyticsType.AMAZON) 
			{
				Debug.LogError("Invalid LogScreen(string screenName) signature for amazoninsights");
			}
			if ((sendTo & AnalyticsType.APPSFLYER) == AnalyticsType.APPSFLYER) 
			{
				Debug.LogError("Invalid LogScreen(string screenName) signature for appsflyer");
			}
			if ((sendTo & AnalyticsType.GA) == AnalyticsType.GA) 
			{
				// Uses GoogleAnalyticsV3.instance rather than the gaInstance cached at start-up.
				GoogleAnalyticsV3.instance.LogScreen(screenName);
			}
			if ((sendTo & AnalyticsType.HISTORY) == AnalyticsType.HISTORY)
			{
				HistoryManager.LogEvent("LogScreen", HistoryManager.Hash("screen", screenName));
			}
		}
		catch (Exception ex)
		{
			iOSBinding.instance.Log(ex);
		}
	}
	
	public void LogAppLaunch(AnalyticsType sendTo, Action callback = null) 
	{
		if (!isAnalyticsActive)
		{
			return;
		}
		
		try 
		{	
			if ((sendTo & AnalyticsType.FLURRY) == AnalyticsType.FLURRY)
			{
				Debug.LogError("Invalid LogAppLaunch() signature for flurry");
			}	
			if ((sendTo & AnalyticsType.LOCALYTICS) == AnalyticsType.LOCALYTICS)
			{
				Debug.LogError("Invalid LogAppLaunch() signature for localytics");
			}
			if ((sendTo & AnalyticsType.AMAZON) == AnalyticsType.AMAZON) 
			{
				Debug.LogError("Invalid LogAppLaunch() signature for amazoninsights");
			}
			if ((sendTo & AnalyticsType.APPSFLYER) == AnalyticsType.APPSFLYER) 
			{
				AppsFlyer.trackAppLaunch();
			}
			if ((sendTo & AnalyticsType.GA) == AnalyticsType.GA) 
			{
				Debug.LogError("Invalid LogAppLaunch() signature for GA");
			}
			if ((sendTo & AnalyticsType.HISTORY) == AnalyticsType.HISTORY)
			{
				// sendTo.ToString() records the flag names, for example "APPSFLYER, HISTORY" for a
				// combined value.
				HistoryManager.LogEvent("LogAppLaunch",HistoryManager.Hash("sendTo",sendTo.ToString()));
			}
		}
		catch (Exception ex)
		{
			iOSBinding.instance.Log(ex);
		}
	}
	
	/// <summary>
	/// While inactive the code is not stored either, so purchases logged later still use the
	/// previous currency.
	/// </summary>
	public void SetCurrencyCode(string code = "USD")
	{
		if (!isAnalyticsActive)
		{
			return;
		}
		
		try 
		{
			currencyCode = code;
			AppsFlyer.setCurrencyCode(code);
		}
		catch (Exception ex)
		{
			iOSBinding.instance.Log(ex);
		}
	}

	public void SetCustomerUserID(string userID, AnalyticsType sendTo)
	{
		if (!isAnalyticsActive)
		{
			return;
		}
		
		try 
		{
			if ((sendTo & AnalyticsType.FLURRY) == AnalyticsType.FLURRY)
			{
				Debug.LogError("Invalid SetCustomerUserID(string userID) signature for flurry");
			}
			if ((sendTo & AnalyticsType.LOCALYTICS) == AnalyticsType.LOCALYTICS) 
			{
				Debug.LogError("Invalid SetCustomerUserID(string userID) signature for localytics");
			}
			if ((sendTo & AnalyticsType.AMAZON) == AnalyticsType.AMAZON) 
			{
				Debug.LogError("Invalid SetCustomerUserID(string userID) signature for amazoninsights");
			}
			if ((sendTo & AnalyticsType.APPSFLYER) == AnalyticsType.APPSFLYER) 
			{
				// The ID is stored only when the AppsFlyer flag is set; the History branch logs
				// the ID it was passed either way.
				custumerID = userID;
				AppsFlyer.setCustomerUserID(custumerID);
			}
			if ((sendTo & AnalyticsType.GA) == AnalyticsType.GA) 
			{
				Debug.LogError("Invalid SetCustomerUserID(string userID) signature for GA");
			}
			if ((sendTo & AnalyticsType.HISTORY) == AnalyticsType.HISTORY)
			{
				HistoryManager.LogEvent("SetCustomerUserID", HistoryManager.Hash("userId",userID));
			}
		}
		catch (Exception ex)
		{
			iOSBinding.instance.Log(ex);
		}
	}
	#endregion
	
	/// <summary>
	/// On quit: flushes queued Amazon events, ends the GA session and gives screen sleep back to
	/// the system setting.
	/// </summary>
	void OnApplicationQuit() 
	{
		if (!isAnalyticsActive)
		{
			return;
		}
		
		amazonSDKInstance.SubmitEvent();
		if (gaInstance != null)
		{
			gaInstance.StopSession();
		}
		
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}
	
	void OnApplicationPause(bool pauseStatus) 
	{	
		if (!isAnalyticsActive)
		{
			return;
		}
		
		amazonSDKInstance.SubmitEvent();
		// Pausing lets the screen sleep and ends the GA session. Resuming keeps the screen awake
		// and starts a new GA session.
		if (pauseStatus) 
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			if (gaInstance != null)
			{
				gaInstance.StopSession();
			}
		}
		else 
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			if (gaInstance != null)
			{
				gaInstance.StartSession();
			}
		}
	}
}
