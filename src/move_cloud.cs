/*
 * Drifts each cloud along +x by 0.012 units per frame, with a small sinusoidal z wobble. A cloud
 * past x = 200 jumps back to −200.
 */
using UnityEngine;

public class move_cloud : MonoBehaviour {

	public GameObject[] clouds;
	
	void Start () 
	{
	}
	
	void Update () 
	{
		for(int i = 0; i < clouds.Length; i++)
		{
			if(clouds[i].transform.position.x > 200)
			{
				clouds[i].transform.position = new Vector3(-200,clouds[i].transform.position.y,clouds[i].transform.position.z);
			}
			// The step is per frame, not scaled by deltaTime, so drift speed follows the frame
			// rate.
			clouds[i].transform.position += new Vector3(0.012f,0,Mathf.Sin(Time.time )*0.002f);
		}
	}
}
