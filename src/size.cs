/*
 * Adds a sine-weighted amount to the x and y scale every frame, so the scale drifts back and
 * forth.
 */
using UnityEngine;

public class size : EnvironmentBase
{
	public float delay;
	public float scaleX = 1;
	public float scaleY = 1;
	public float speed = 1;

	void Update ()
	{
		if(isBlocked)
			return;
			
		float scale = Mathf.Sin ((Time.time + delay)*speed);
		transform.localScale += new Vector3(scale*scaleX, scale*scaleY, 0);
	}
}
