/*
 * Bobs the object up and down around its starting local position on a sine. Stop tweens it with
 * iTween over 0.7 s to where the sine would be and returns it to base speed. StartAnimation raises
 * speed to speedDivider times the base.
 */
using UnityEngine;

public class up_down : EnvironmentBase
{
	public float distance = 1;
	
	public float delay;
	public float speed = 1;
	public float speedDivider = 5;
	Vector3 pos;
    [HideInInspector]
	public float speedOnAnimation;
	protected bool isStopping;
	protected bool isStopCalled;
	
	
	void Start()
	{
		speedOnAnimation = speed * speedDivider;
		pos = transform.localPosition;
	}
	
	void Update ()
	{
		
		if(isBlocked)
			return;
		if(isStopping) 
		{
			StopAnimation(0.7f);
			return;
		}
		Vector3 newPosition = new Vector3(pos.x, pos.y + Mathf.Sin((Time.time + delay)*speed)*distance, pos.z);
		transform.localPosition = newPosition;
	}
	
	/// <summary>
	/// Runs once per Stop because of isStopCalled; OnStopComplete, called by name through
	/// onComplete, clears both flags so Update resumes the sine.
	/// </summary>
	protected void StopAnimation(float stopTime)
	{
		if(isStopCalled)
			return;
		isStopCalled = true;
		speed = speedOnAnimation / speedDivider;
	
		Vector3 newPosition = new Vector3(pos.x, pos.y + Mathf.Sin((Time.time + delay+stopTime)*speed)*distance, pos.z);
		iTween.MoveTo(gameObject, iTween.Hash("islocal", true, "time", stopTime, "position", newPosition, "onComplete", "OnStopComplete", "onCompleteTarget", gameObject));	
	}
	
	protected void OnStopComplete()
	{
		isStopping = false;
		isStopCalled = false;
	}
	public void Stop()
	{
		isStopping = true;
	}
	
	public void StartAnimation()
	{
		speed = speedOnAnimation;
	}
}
