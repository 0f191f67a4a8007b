/*
 * Rocks the object about its local z on a sine, updating only every second frame. Stop eases it
 * with iTween over 0.7 s to where the sine would be, then normal rocking resumes at base speed and
 * amplitude. StartAnimation switches to amplified values: angleDivider times the angles and
 * speedDivider times the speed.
 */
using UnityEngine;

public class rot : EnvironmentBase
{
	public float delay = 1;
	public float speed = 3.0f;
	public float startAngle;

	public float maxAngle = 4.0f; 

	float lastAngle;
	public float speedDivider = 3;
	public float angleDivider = 6;
    [HideInInspector]
	public float startAngleOnAnimation;
	[HideInInspector]
	public float maxAngleOnAnimation;
	[HideInInspector]
	public float speedOnAnimation;

	bool isSecond = true;
	protected bool isStopping;
	protected bool isStopCalled;

    void Start()
    {
        isStopping = false;
        isStopCalled = false;
        // Amplified values are fixed from the Inspector settings at Start; e.g. maxAngle 4 with
        // angleDivider 6 gives 24, and speed 3 with speedDivider 3 gives 9.
        startAngleOnAnimation = startAngle * angleDivider;
        maxAngleOnAnimation = maxAngle * angleDivider;
        speedOnAnimation = speed * speedDivider;
    }
	
	void Update ()
	{
        isSecond = !isSecond;
        if(isSecond)
            return;
        if (isBlocked)
            return;
        if (isStopping)
        {
            StopAnimation(0.7f);
            return;
        }

	    float sinAngle = startAngle - Mathf.Sin ((Time.time + delay)*speed) * maxAngle;                
        // Changes under 0.2 degrees are skipped, so the angle moves in steps of at least that
        // size.
        if (Mathf.Abs(sinAngle - lastAngle) < 0.2f)
            sinAngle = lastAngle;
		transform.localEulerAngles = new Vector3(0, 0, sinAngle);
	    
        lastAngle = sinAngle;        
	}

    protected void StopAnimation(float stopTime)
    {
        if (isStopCalled)
            return;
        // The guard starts the tween once per Stop; OnStopComplete, called by name through
        // iTween's onComplete, clears both flags.
        isStopCalled = true;
        speed = speedOnAnimation / speedDivider;

        float sinAngle = startAngle - Mathf.Sin((Time.time + delay+ stopTime) * speed) * maxAngle;       
        iTween.RotateTo(gameObject, iTween.Hash("islocal", true, "z", sinAngle, "time", stopTime, "onComplete", "OnStopComplete", "onCompleteTarget", gameObject));
        
    }

    protected void OnStopComplete()
    {
        isStopping = false;
        isStopCalled = false;
    }

	public void Stop()
	{
		isStopping = true;
        startAngle = startAngleOnAnimation / angleDivider;
        maxAngle = maxAngleOnAnimation / angleDivider;

	}
	
	public void StartAnimation()
	{
		startAngle = startAngleOnAnimation;
		maxAngle = maxAngleOnAnimation;
		speed = speedOnAnimation;
	}
}
