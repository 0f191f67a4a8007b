/*
 * Sways a set of objects around their starting rotation. Start records each one's Euler angles.
 * Update adds a cosine to x and a sine to y, scaled by scale, with a period of 2π seconds.
 */
using UnityEngine;

public class kamish_movement : MonoBehaviour {

	public  Vector2 scale;
	public  GameObject[] kamish;
	private System.Collections.Generic.List<Vector3> kamPos;
	
	void Start ()
	{
		kamPos = new System.Collections.Generic.List<Vector3>();
		// kamPos is parallel to kamish by index, so the array must not grow after Start.
		for(int i = 0; i < kamish.Length; i++)
		{
			kamPos.Add(kamish[i].transform.eulerAngles);
		}
	}
	
	void Update () 
	{
		for(int i = 0; i < kamish.Length; i++)
		{
			kamish[i].transform.eulerAngles = new Vector3(kamPos[i].x + Mathf.Cos(Time.time ) * scale.x, 
			                                        kamPos[i].y + Mathf.Sin(Time.time ) * scale.y, 
			                                        kamPos[i].z);
		}
	}
}
