/*
 * Moves the object back and forth along x between minus and plus positionLimit, 0.003 units per
 * frame, with a small sine-based z drift, and reverses at each limit.
 */
using UnityEngine;

public class CloudsMoving : MonoBehaviour 
{
	private const float step = 0.003f;
	private bool left2right = true;
	private float positionLimit = 4f;

	private void Start()
	{
		// Screens exactly 1136 pixels wide use a narrower range of 3.
		if(Screen.width == 1136)
		{
			positionLimit = 3f;
		}
		else
		{
			positionLimit = 4f;
		}
	}
	
	private void Update () 
	{
		if(left2right && transform.position.x < positionLimit)
		{
			transform.position = new Vector3(
				transform.position.x + step, 
				transform.position.y, 
				transform.position.z + Mathf.Sin(transform.position.x) / 1200);
		}
		else if(!left2right && transform.position.x > -positionLimit)
		{
			transform.position = new Vector3(
				transform.position.x - step, 
				transform.position.y, 
				transform.position.z + Mathf.Sin(transform.position.x) / 1200);
		}
		else if(transform.position.x >= positionLimit || transform.position.x <= -positionLimit)
			left2right = !left2right;
	}
}
