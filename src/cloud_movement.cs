/*
 * Drifts the object right 0.01 per frame and wraps it to x -24 once past x 20; blocked objects
 * stay still.
 */
using UnityEngine;

public class cloud_movement : EnvironmentBase
{

	void Start ()
	{
		pos = transform.localPosition;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(isBlocked)
			return;
		
		transform.localPosition += new Vector3(0.01f, 0, 0);
		if(transform.localPosition.x > 20)
		{
			transform.localPosition = new Vector3(-24, pos.y, pos.z);	
		}
	}
	
	Vector3 pos;
}
