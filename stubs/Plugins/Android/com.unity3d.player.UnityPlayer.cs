// Stand-in for the Java classes com.unity3d.player.UnityPlayer and UnityPlayerActivity: the current
// activity is an object the plug-ins are handed as their context, with its package manager.
namespace com.unity3d.player
{
	public class UnityPlayerActivity
	{
		android.content.pm.PackageManager packageManager = new android.content.pm.PackageManager();

		public android.content.pm.PackageManager getPackageManager()
		{
			return packageManager;
		}
	}

	public class UnityPlayer
	{
		public static UnityPlayerActivity currentActivity = new UnityPlayerActivity();
	}
}
