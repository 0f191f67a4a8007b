/*
 * Each frame sets the euler angles from a sine of the time since Start, swinging z by up to four
 * degrees.
 */
using UnityEngine;

public class HvostRotate : MonoBehaviour {
    float startTime;

	void Start () {
        startTime = Time.time;
	}
	
	void Update () {
        transform.eulerAngles = new Vector3(transform.rotation.x - 90, transform.rotation.y, transform.rotation.z + Mathf.Sin(2 * (Time.time - startTime)) * 4) ;
    }
}
