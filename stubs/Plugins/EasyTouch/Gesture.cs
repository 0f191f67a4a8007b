// Stand-in for EasyTouch's Gesture: what one finger did (its index, screen position, the object under it when it went down).
using UnityEngine;

public class Gesture
{
	public int fingerIndex;
	public Vector2 position;
	public GameObject pickObject;

	// The touch position in world space: z is the distance from the main camera, or (worldZ) a world z.
	public Vector3 GetTouchToWordlPoint(float z, bool worldZ = false)
	{
		Camera cam = Camera.main;
		if (cam == null) return new Vector3(position.x, position.y, z);
		if (worldZ) z -= cam.transform.position.z;
		return cam.ScreenToWorldPoint(new Vector3(position.x, position.y, z));
	}
}
