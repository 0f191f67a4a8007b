// Stand-in for the Java class com.dorvitia.utils.ConnectionDetector: asks this machine whether a network
// interface other than loopback is up.
using System.Net.NetworkInformation;

namespace com.dorvitia.utils
{
	public class ConnectionDetector
	{
		public static bool isConnectingToInternet()
		{
			return NetworkInterface.GetIsNetworkAvailable();
		}
	}
}
