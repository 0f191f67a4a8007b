// Stand-in for the SynoTo helper library: shorthand Transform extensions for single position components.
using UnityEngine;

namespace SynoTo
{
	public static class TransformExtensions
	{
		public static float GetPositionX(this Transform t)
		{
			return t.position.x;
		}

		public static float GetPositionY(this Transform t)
		{
			return t.position.y;
		}

		public static float GetPositionZ(this Transform t)
		{
			return t.position.z;
		}

		public static float GetLocalPositionY(this Transform t)
		{
			return t.localPosition.y;
		}

		public static float GetLocalPositionZ(this Transform t)
		{
			return t.localPosition.z;
		}

		public static void SetPositionX(this Transform t, float x)
		{
			t.position = new Vector3(x, t.position.y, t.position.z);
		}
	}
}
