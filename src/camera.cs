/*
 * Tilts the camera slightly with the device's accelerometer on Android and iOS, and with the mouse
 * elsewhere.
 */
using UnityEngine;

public class camera : EnvironmentBase
{
	Vector3 cameraPosition;
	
	void Start ()
	{
		cameraPosition = transform.position;
	}
	
	Vector3 acc = Vector3.zero;
	void Update ()
	{
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			float step = 0.07673080f;
			
			foreach (AccelerationEvent accelEvent in Input.accelerationEvents) 
			{
				Vector3 accel = new Vector3(-1 * accelEvent.acceleration.y, -1 * accelEvent.acceleration.x, accelEvent.acceleration.z);
				// Exponential smoothing: each reading adds a step-sized share and the running
				// value keeps the rest.
				acc = accel * step + (acc * (1.0F - step));
			}
			
			float toAngle = 7.0f;
			accCurAngle += (toAngle - accCurAngle) * (Time.deltaTime*2);

			Vector3 accRes = acc*accCurAngle;
			accRes.y = Mathf.Clamp(accRes.y / 2.0f, -1.5f, 1.5f);
			// Pitch ends between 0 and 0.8 and yaw between -1.5 and 1.5 degrees, before the 0.16
			// pitch offset.
			accRes.x = Mathf.Clamp(accRes.x / 5.0f - 0.4f, 0, 0.8f);
			transform.localEulerAngles = new Vector3 (accRes.x + 0.16f, accRes.y, 0);
		}
		else
		{
			Vector3 mouse = Input.mousePosition;
			float y = (mouse.y - Screen.height)/2500;
			
			if(y > 0)
				y = 0;
			
			// Yaw example: width 1000 and mouse x 750 give (500 - 750) × -1 / 500 = 0.5 degrees.
			transform.localEulerAngles = new Vector3 (y + 0.16f, ((Screen.width/2) - (mouse.x))*-1/500, 0);
		}

	}
	Vector3 focusPosition = new Vector3(0,0,1000);
	float accCurAngle = 7;
}
