// Stand-in for Unity's small enums (UnityEngine), with Unity's values.
namespace UnityEngine
{
	/// <summary>
	/// Each enum here holds only some of Unity's members.
	/// </summary>
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		IPhonePlayer = 8,
		Android = 11
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum Space
	{
		World = 0,
		Self = 1
	}

	public enum PrimitiveType
	{
		Cube = 3,
		Quad = 5
	}

	public enum TextureFormat
	{
		RGBA32 = 4,
		ARGB32 = 5,
		ETC_RGB4 = 34
	}

	public enum TextAlignment
	{
		Left = 0,
		Center = 1
	}

	public enum CameraClearFlags
	{
		Skybox = 1,
		Depth = 3,
		Nothing = 4
	}

	public enum AndroidActivityIndicatorStyle
	{
		Large = 0
	}

	public enum TouchScreenKeyboardType
	{
		ASCIICapable = 1
	}
}
