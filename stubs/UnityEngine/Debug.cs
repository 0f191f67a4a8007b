// Stand-in for Unity's Debug (UnityEngine): every line goes to standard output and to Player.onLog.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message)
		{
			Player.Log(Text(message));
		}

		public static void LogWarning(object message)
		{
			Player.Log("Warning: " + Text(message));
		}

		public static void LogError(object message)
		{
			Player.Log("Error: " + Text(message));
		}

		public static void LogException(Exception exception)
		{
			Player.Log("Exception: " + exception);
		}
	}
}
