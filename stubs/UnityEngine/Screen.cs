// Stand-in for Unity's Screen (UnityEngine): one fixed landscape resolution of 1280 x 800.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 800; } }
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}
}
