// Stand-in for the Java class com.appsflyer.AppsFlyerUrlSchemeActivity: the app was not opened from a link.
namespace com.appsflyer
{
	public class AppsFlyerUrlSchemeActivity
	{
		public static string GetUrlScheme()
		{
			return null;
		}
	}
}
