/*
 * Puffs the object above its starting scale by a pulsing absolute sine, growing y 1.8 times as
 * much as x; isStop shrinks it to zero.
 */
using UnityEngine;

public class smoke_anim : EnvironmentBase
{
	public float delay;
	public float speed = 1;
	public float maxScale = 0.05f;
	[HideInInspector]
	public bool isStop;
	Vector3 startScale;

	void Start()
	{
		startScale = transform.localScale;	
	}
	
	void Update ()
	{
		if(isBlocked)
			return;
		
		if(isStop)
		{
			transform.localScale = new Vector3(0, 0, 0);	
			return;
		}
		float scaleRoll = Mathf.Abs (Mathf.Sin ((Time.time/2 + delay/2)*speed /2)) * maxScale;
		transform.localScale = new Vector3 (startScale.x + scaleRoll, (startScale.y + scaleRoll * 1.8f), startScale.z);
	}
}
