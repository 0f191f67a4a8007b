/*
 * Sways the object about its start angles, each axis on its own sine wave shaped by delay, speed
 * and amplitude.
 */
using UnityEngine;

public class grass : EnvironmentBase
{	
	public float startAngleX;
	public float startAngleY;
	public float startAngleZ;
	
	public float angleX = 3.0f;
	public float angleY = 5.0f;
	public float angleZ = 1.0f;
	
	public float delayX;
	public float delayY;
	public float delayZ;
	
	public float speedX = 2.0f;
	public float speedY = 1.0f;
	public float speedZ = 1.0f;

	void Update ()
	{
		if(isBlocked)
			return;
			
		// Locals shadow the amplitude fields, which are read through this; amplitude 3 swings x
		// between startAngleX - 3 and startAngleX + 3.
		float angleX = startAngleX - Mathf.Sin ((Time.time + delayX) * speedX) * this.angleX;
		float angleY = startAngleY - Mathf.Sin ((Time.time + delayY) * speedY) * this.angleY;
		float angleZ = startAngleZ - Mathf.Sin ((Time.time + delayZ) * speedZ) * this.angleZ;
		transform.localEulerAngles = new Vector3(angleX, angleY, angleZ);
	}
}
