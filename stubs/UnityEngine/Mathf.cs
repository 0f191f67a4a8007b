// Stand-in for Unity's Mathf and Random (UnityEngine): float maths with Unity's rules; seeded random numbers.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Mathf
	{
		public const float PI = 3.14159274f;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = 0.0174532924f;
		public const float Rad2Deg = 57.29578f;
		public static readonly float Epsilon = float.Epsilon;
		internal static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int v) { return Math.Abs(v); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static int Clamp(int value, int min, int max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float Clamp01(float value)
		{
			return value < 0f ? 0f : (value > 1f ? 1f : value);
		}

		public static float Lerp(float from, float to, float t)
		{
			return from + (to - from) * Clamp01(t);
		}

		public static float InverseLerp(float from, float to, float value)
		{
			return from != to ? Clamp01((value - from) / (to - from)) : 0f;
		}
	}

	public sealed class Random
	{
		static int currentSeed;
		static System.Random rng = new System.Random(0);

		// Fixed start seed, so a run is the same every time (Player.Reset may set it again).
		public static int seed
		{
			get { return currentSeed; }
			set
			{
				currentSeed = value;
				// A seed starts System.Random's sequence, so the numbers drawn differ from those
				// Unity gives for the same seed.
				rng = new System.Random(value);
			}
		}

		public static float value { get { return (float)(rng.Next(0, 0x1000001) / (double)0x1000000); } }

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		public static int Range(int min, int max)
		{
			return max > min ? min + rng.Next(max - min) : min;
		}
	}
}
