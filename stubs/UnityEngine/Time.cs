// Stand-in for Unity's Time (UnityEngine): simulated time in fixed frames of 1/30 s (Player.Step).
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return (float)Player.timeNow; } }
		public static float deltaTime { get { return Player.FrameTime; } }
		public static float realtimeSinceStartup { get { return (float)Player.realTime; } }
		public static float timeSinceLevelLoad { get { return (float)(Player.timeNow - Player.levelLoadTime); } }
		public static int frameCount { get { return Player.frameCount; } }
		public static float fixedDeltaTime = 0.02f;
	}
}
