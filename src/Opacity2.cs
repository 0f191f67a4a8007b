/*
 * Fades the attached renderer's material alpha up and down on a sine wave.
 */
using UnityEngine;

public class Opacity2 : MonoBehaviour 
{

	public Color c;
	
	public float minOpacity;	
	public float delay = 0.1f;
	public float speed = 3;
	public float maxOpacity = 1.0f;
	
	
	void Start()
	{
		c = renderer.material.color;
	}
	
	void Update () 
	{		

		// Ranges from minOpacity to 1 + minOpacity before the cap below.
		float opacity = (1 + Mathf.Sin((Time.time + delay) * speed)) / 2 + minOpacity;
		if (opacity > maxOpacity)
		    opacity = maxOpacity;

		renderer.material.color = new Color(1,1,1,opacity);
	}
}
