/*
 * Flickers the material's alpha up and down between minOpacity and maxOpacity, adding a random
 * extra step each frame, with the colour forced to white.
 */
using UnityEngine;

public class light_from_hut : EnvironmentBase
{
	public float minOpacity = 0.5f;
	public float maxOpacity = 0.8f;
	public float speed = 0.015f;
	public float randomMax = 0.01f;
	public float randomMin;

	bool direction;

	void Update ()
	{
		if(isBlocked)
			return;
		
		Color currentColor = renderer.material.color;
		float plusOffset = Random.Range(randomMin, randomMax);
		if(direction)
		{
			
			renderer.material.color = new Color (1, 1, 1, currentColor.a + speed + plusOffset);	
			// The bound check uses the alpha from before this frame's step, so alpha may pass a
			// bound by one step before reversing.
			if(currentColor.a >= maxOpacity)
				direction = false;
		}
		else
		{
			renderer.material.color = new Color (1, 1, 1, currentColor.a - speed - plusOffset);
			if(currentColor.a <= minOpacity)
				direction = true;
		}
	}
    
}
