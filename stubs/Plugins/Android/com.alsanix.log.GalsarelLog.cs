// Stand-in for the Java class com.alsanix.log.GalsarelLog (the app's logcat bridge): writes to the log.
using UnityEngine;

namespace com.alsanix.log
{
	public class GalsarelLog
	{
		public static void LogDebug(string message)
		{
			Debug.Log(message);
		}
	}
}
