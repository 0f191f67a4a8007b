/*
 * Forwards channel subscriptions, notification messages and installation data to static methods of
 * one Android Java class. Init creates the shared handle only on Android, so Init must run before
 * any other call. Elsewhere, or before Init, the handle stays null and every method logs and
 * returns.
 */
using UnityEngine;

public class ParseNotificationPlugin: Singleton<ParseNotificationPlugin> {
	
	static AndroidJavaClass parseNotificationPlugin = null;
	
	public override void Init(){
		base.Init();
		if(Application.platform != RuntimePlatform.Android)
			return;
			
		// The handle is static, so every caller shares this one Java class reference.
		parseNotificationPlugin = new AndroidJavaClass ("com.appsflyer.AppsFlyerBroadcastReceiver");
	}
	
	public void SubscribeToChannel(string channel) {
		if (parseNotificationPlugin == null || Application.platform != RuntimePlatform.Android) {
			Debug.LogError("ParseNotificationPlugin is null");
			return;
		}
		parseNotificationPlugin.CallStatic ("SubscribeToChannel", channel);	
	}
	public void UnSubscribeFromChannel(string channel) {
		if (parseNotificationPlugin == null || Application.platform != RuntimePlatform.Android) {
			Debug.LogError("ParseNotificationPlugin is null");
			return;
		}
		parseNotificationPlugin.CallStatic ("UnSubscribeFromChannel", channel);	
	}
	public string GetNotificationMessage() {
		if (parseNotificationPlugin == null || Application.platform != RuntimePlatform.Android) {
			Debug.LogWarning("ParseNotificationPlugin is null");
			// The empty string is the no-message result for callers on other platforms or before
			// Init.
			return string.Empty;
		}
			
		return parseNotificationPlugin.CallStatic<string> ("GetNotificationMessage");

	}
	public void RemoveNotificationMessage() {
		if (parseNotificationPlugin == null || Application.platform != RuntimePlatform.Android) {
			Debug.LogError("ParseNotificationPlugin is null");
			return;
		}
		parseNotificationPlugin.CallStatic ("RemoveNotificationMessage");	
	}
	public void SaveInstallationData(string key, string val) {
		if (parseNotificationPlugin == null || Application.platform != RuntimePlatform.Android) {
			Debug.LogError("ParseNotificationPlugin is null");
			return;
		}
		// The key and value are passed in that order to the Java method.
		parseNotificationPlugin.CallStatic ("SaveInstallationData", key, val);
	}
	
}
