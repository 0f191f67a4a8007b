// Stand-in for the Java class android.content.pm.PackageManager: no other app is installed on this
// device, so no package has a launch intent.
namespace android.content.pm
{
	public class PackageManager
	{
		public object getLaunchIntentForPackage(string packageName)
		{
			return null;
		}
	}
}
