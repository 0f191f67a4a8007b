/*
 * Pulses the material's alpha on an absolute sine, with the colour forced to white.
 */
using UnityEngine;

public class opacity : EnvironmentBase
{
	public Color c;

	public float minOpacity;
	public float maxOpacity = 1.0f;
	
	public float delay = 1;
	public float speed = 3.0f;
	
	void Start ()
	{
		c = renderer.material.color;
	}
	
	void Update ()
	{
		if(isBlocked)
			return;
		// Runs from minOpacity to 1 + minOpacity, capped at maxOpacity, and repeats every 4π /
		// speed seconds, about 4.2 s at speed 3.
		float opacity = 1-Mathf.Abs(Mathf.Sin ((Time.time/2 + delay/2)*speed/2)) + minOpacity;
		if(opacity < 0.001f)
		opacity = 0;
		if(opacity > maxOpacity)
		opacity = maxOpacity;
		
		renderer.material.color = new Color (1, 1, 1, opacity);
	}
}
