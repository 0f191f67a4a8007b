/*
 * Each frame swings the x angle around -90 by up to two degrees, faster for larger index; index 0
 * stays still.
 */
using UnityEngine;

public class KacheliRotate : MonoBehaviour {
    float startTime;
    public int index = 0;

    void Start () {
        startTime = Time.time;
	}

	void Update () {
        transform.eulerAngles = new Vector3(transform.rotation.x + Mathf.Sin(index * 2 * (Time.time - startTime)) * 2 - 90, transform.rotation.y, transform.rotation.z);
    }
}
