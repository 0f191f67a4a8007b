/*
 * Turns the object with a one-finger drag: vertical movement turns it about world x and horizontal
 * movement about world y, both scaled by _speed. A touch that begins arms rotation, moves rotate
 * only while armed and the level is unfinished, and each touch end runs Check and then disarms.
 * Once both local angles sit within 2 degrees of zero, levelComplete is set; after that, Update
 * eases the rotation every frame and OnGUI draws a label.
 */
using UnityEngine;


public class TouchRotate : MonoBehaviour 
{
  private bool _canRotate;
	private bool levelComplete;
	
public bool CanRotate 
{
	get 
	{
		return _canRotate;
	}
	private set 
	{
		_canRotate = value;
	}
}

  [SerializeField] private float _speed = 1f;
	
	private Transform _cachedTransform = null;
   
  private void Start()
	{
		_cachedTransform = transform;
		levelComplete = false;
  }

	private void Update()
	{
		if (levelComplete)
		{
			RotateToZero();
		}
		if (Input.touchCount > 0)
		{
			Touch touch1 = Input.GetTouch(0);
			
			switch (Input.GetTouch(0).phase)
			{
			case TouchPhase.Began:	
				if (VerifyTouch(touch1)) 
				{
					CanRotate = true;
				}
				break;
				
			case TouchPhase.Moved:
				if (CanRotate && !levelComplete)
				{
					RotateObject(touch1);
				}
				break;
				
			case TouchPhase.Ended:
				Check();
				CanRotate = false;
				break;
			}
		}
	}
	  
	private bool VerifyTouch(Touch touch)
	{
		return true;
	}
	
	private void RotateObject(Touch touch)
	{
		float y = touch.deltaPosition.y;
		float x = touch.deltaPosition.x;
		iOSBinding.instance.Log("Position x = " + touch.position.x + " Position y = " + touch.position.y);
		// If x has entered the 90 to 270 band, it is snapped back to the nearer edge instead of
		// applying this drag: 95 becomes 89.9 and 265 becomes 270.1.
		if (_cachedTransform.localEulerAngles.x > 90 && _cachedTransform.localEulerAngles.x < 270)
		{
			float newAngleOX;
			if (_cachedTransform.localEulerAngles.x < 180)
			{
				newAngleOX = 89.9f;
			}
			else
			{
				newAngleOX = 270.1f;
			}
			_cachedTransform.localEulerAngles = new Vector3(newAngleOX, _cachedTransform.localEulerAngles.y, 0);
		}
		else
		{
			_cachedTransform.Rotate(new Vector3(y, 0, 0) * _speed, Space.World);
		}
		
		if (_cachedTransform.localEulerAngles.y > 90 && _cachedTransform.localEulerAngles.y < 270)
		{
			float newAngleOY;
			if (_cachedTransform.localEulerAngles.y < 180)
			{
				newAngleOY = 89.9f;
			}
			else
			{
				newAngleOY = 270.1f;
			}
			_cachedTransform.localEulerAngles = new Vector3(_cachedTransform.localEulerAngles.x, newAngleOY, 0);
		}
		else
		{
			_cachedTransform.Rotate(new Vector3(0, -x, 0) * _speed, Space.World);
		}

	}
	
	private void Check()
	{
		float angleOX = _cachedTransform.localEulerAngles.x;
		float angleOY = _cachedTransform.localEulerAngles.y;
		
		// Euler angles wrap, so 359 counts as near zero because 360 - 359 = 1 < 2.
		if ((360 - angleOX < 2) || (angleOX < 2))
		{
			if ((360 - angleOY < 2) || (angleOY < 2))
			{
				levelComplete = true;
			}
		}
		
	}
	
	private void RotateToZero()
	{
		Quaternion endQuat = Quaternion.LookRotation(Vector3.zero );
		
		// Moves a Time.deltaTime * 2 fraction of the way toward endQuat on each frame while
		// levelComplete stays true.
		this._cachedTransform.rotation = Quaternion.Slerp(_cachedTransform.rotation, endQuat, Time.deltaTime * 2.0f);
		
	}
	
	private void OnGUI()
	{
		if (levelComplete)
		{
			GUI.Label(new Rect(220, 10, 100, 100), "Done!");
		}
	}
}
