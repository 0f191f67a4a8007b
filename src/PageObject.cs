/*
 * Handles a page item that fades in and out through GKObject opacity, squashes on tap and slides
 * back to its start position when dropped. Enable must run first: it fetches the GKObject, records
 * the position and scale that Tap and OnDrop use, and adds the tap handler once.
 */
using UnityEngine;
using TouchScreenKeyboard = UnityEngine.TouchScreenKeyboard;

public class PageObject : MonoBehaviour 
{
	[HideInInspector]
	public GKObject gk;
	
	
	Vector3 initialPosition;
	Vector3 initialScale;
	
	public void Enable()
	{
		if (gk == null)
		{
			gk = gameObject.GetComponent<GKObject>();
			gk.opacity = 0;
			initialPosition = transform.localPosition;
			initialScale = transform.localScale;
			gk.onTap += delegate(GKBase a, int b) {
				Application.OpenURL("https://itunes.apple.com/app/idYOUR_APP_ID");
			};
		}
		
		gk.gameObject.SetActive(true);
		gk.opacity = 0;
		Tween.OpacityTo(gk, "to", 1, "time", 0.3f);
	}
	
	public void Disable()
	{
		Tween.OpacityTo(gk, "to", 0, "time", 0.3f, "oncomplete", new TweenCallback(()=>
		{
			gk.gameObject.SetActive(false);
		})); 
	}
	
	public void MouseDown()
	{
		
	}
	
	public void Tap()
	{
		// With an initial scale of (1, 1), the item goes to 0.8 by 1.2 over 0.1 seconds and then
		// back to 1 by 1.
		Tween.ScaleTo(transform, "x", 0.8f * initialScale.x, "y", 1.2f * initialScale.y, "time", 0.1f, "oncomplete", new TweenCallback(()=>
		{
			Tween.ScaleTo(transform, "x", 1.0f * initialScale.x, "y", 1.0f * initialScale.y, "time", 0.1f);
		}));
	}
	
	public void OnDrop(Vector3 dragStartPos)
	{
		Tween.MoveTo(transform, "position", initialPosition);
	}
}
