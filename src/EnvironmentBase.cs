using UnityEngine;

/// <summary>
/// Base of the ambient scene animations. isBlocked is set while an alert is open, and the
/// animations and their taps wait until it is cleared.
/// </summary>
public class EnvironmentBase : MonoBehaviour
{
	public static bool isBlocked;
}
