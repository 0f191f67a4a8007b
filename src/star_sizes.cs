/*
 * Twinkles the object with a random phase: alpha runs between 0.5 and 1.5, and the x and y scale
 * swing 5 around the start value.
 */
using UnityEngine;

public class star_sizes : EnvironmentBase
{
	Vector3 startScale;

	float rand;
	Color c;

	void Start()
	{
		c = renderer.material.color;
		// This is the integer overload, so the phase is a whole number from 0 to 499.
		rand = Random.Range(0, 500);
		startScale = transform.localScale;
	}

	void Update ()
	{
		if(isBlocked)
			return;
		
		renderer.material.color = new Color (c.r, c.g, c.b, 1-Mathf.Sin (Time.time + rand)/2);
		
		float scaleX = startScale.x + Mathf.Sin (Time.time + rand) * 5;
		transform.localScale = new Vector3 (scaleX, scaleX, 0);
	}
}
