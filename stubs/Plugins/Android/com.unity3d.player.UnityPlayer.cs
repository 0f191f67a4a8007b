// Stand-in for the Java classes com.unity3d.player.UnityPlayer and UnityPlayerActivity: the current
// activity is an object the plug-ins are handed as their context.
namespace com.unity3d.player
{
	public class UnityPlayerActivity
	{
	}

	public class UnityPlayer
	{
		public static UnityPlayerActivity currentActivity = new UnityPlayerActivity();
	}
}
