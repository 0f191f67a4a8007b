/*
 * Tilts the camera rig from the device accelerometer. Each frame it low-pass filters the
 * acceleration samples, clamps them and maps them to a target pitch and yaw, adds a decaying
 * offset, and eases the rotation object toward the result.
 */
using UnityEngine;

public class CameraConstraint : MonoBehaviour {
	
	private const float 	kAccelerometerMinStep   = 0.02f;
	private const float 	kAccelerometerNoiseAttenuation = 3.0f;
	
	public Camera rayCamera;
	public Camera guiCamera;
	public Transform cameraGo;
	public Transform cameraRotationGo;
			
	Vector3 flip_start_point;
	Vector3 rot_drag_position;
	
	Vector3 camera_rotaion = Vector3.zero;
	Vector3 camera_target_rotation = Vector3.zero;
	
	Vector3 acc = Vector3.zero;
	Vector3 accLimit;
	float accCurAngle = 7.0f;
	
	void Update() {
		
		foreach (AccelerationEvent touch in Input.accelerationEvents) {
    		// The factor is reset for every sample, so each sample is blended with the same weight
    		// of about 0.0767.
    		float lowPassFilterFactor = 0.07692308f;				// tweakable 	
			lowPassFilterFactor *= 0.9975f;							// optional : smoothly lower the filter's intensity

   			// Swaps and negates x and y so that device tilt lines up with the camera's pitch and
   			// yaw axes.
   			Vector3 changed_Vector3 = new Vector3(-touch.acceleration.y, -touch.acceleration.x, touch.acceleration.z);
			
			acc = changed_Vector3 * lowPassFilterFactor + acc * (1-lowPassFilterFactor);  // apply filter
   		}
		
		acc.x = Mathf.Clamp(acc.x, -0.2f, 0.3f);
		acc.y = Mathf.Clamp(acc.y, -0.4f, 0.4f);
		
		float accTargetAngle = 7.0f;
		// accCurAngle starts at 7 and this target is also 7, so it stays 7 unless the starting
		// value is changed.
		accCurAngle += (accTargetAngle - accCurAngle) * (Time.deltaTime * 2.0f);
		
		Vector3 newAcc = acc;
		newAcc *= accCurAngle;
		newAcc.x += 10.0f;
		newAcc.y *= 1.5f;
		
		// Worked example with acc.x = 0: 0·7 + 10 = 10, then −(10 − 3.5) = −6.5, which lies inside
		// the pitch clamp of −15 to −2 on the next line.
		newAcc.x = -(newAcc.x - accCurAngle / 2.0f);
		
		// The two-argument Vector3 constructor leaves z at 0, so the camera never rolls. Yaw
		// example: acc.y = 0.4 gives 0.4·7·1.5 = 4.2.
		Vector3 new_rot = new Vector3(Mathf.Clamp(newAcc.x, -15.0f, -2.0f), Mathf.Clamp(camera_target_rotation.y + newAcc.y, -15.0f, 15.0f));
		
		new_rot = new Vector3(Mathf.Clamp(camera_target_rotation.x + new_rot.x, -15.0f, 25.0f), new_rot.y, new_rot.z);
		
		// The offset decays by 3·deltaTime of its size each frame, about 5% at 60 fps.
		camera_target_rotation -= camera_target_rotation * (Time.deltaTime * 3.0f);
		
		// Exponential easing: at 60 fps, 25·deltaTime closes about 42% of the gap to the target
		// each frame.
		camera_rotaion += (new_rot - camera_rotaion) * (Time.deltaTime * 25.0f);
		
		cameraRotationGo.localEulerAngles = camera_rotaion;
		
		Vector3 blaPosition = cameraGo.localPosition;
		cameraGo.localPosition = blaPosition;	
	}
}
