using UnityEngine;

public class move_texture : EnvironmentBase
{
	public float speedX;
	public float speedY;
	
	// Update is called once per frame
	void Update ()
	{
		if(isBlocked)
			return;
		
		Vector2 textureOffset = new Vector2(speedX, speedY);
		
		// The offset accumulates every frame, so speed is in texture units per frame.
		renderer.material.mainTextureOffset += textureOffset;
	}
}
