/*
 * Scales a GameObject for the screen's aspect-ratio class, then pins it to one of nine anchor
 * points of the UI camera's view, pushed inward by half its own size plus an offset. Start posts
 * ScreenAdaptionStarted, runs the AdaptForScreen coroutine to completion and then posts
 * ScreenAdaptionFinished, which lets ScreenAdaptorCamera count the adaptors still working.
 * AdaptForScreen reads the ratio class and anchor points from ScreenAdaptorCamera.instance, so
 * nothing changes while that singleton is unset. GetBoundWithChildren supplies the measured object
 * size, and ResetPosition reruns the adaptation without posting either notification.
 */
using UnityEngine;
using System.Collections;
using Ratio = ResolutionAdapter.Resolution;

public class ScreenAdaptor : MonoBehaviour {
	
	private Vector3 adaptedPosition;
	
	private Vector2 anchorPosition;
	
	private Vector3 objectSize;
	
	//Serialized to inspector
	public enum ScalingFormat{SCALAR,VECTOR3}
	public enum Anchor{UPPER_LEFT,UPPER_CENTER,UPPER_RIGHT,MIDDLE_LEFT,MIDDLE_CENTER,MIDDLE_RIGHT,BOTTOM_LEFT,BOTTOM_CENTER,BOTTOM_RIGHT}
	/// <summary>
	/// SCALAR applies the matching ratio float to all three axes; VECTOR3 applies the matching _v3
	/// vector as it is.
	/// </summary>
	public ScalingFormat scaleFormat;
	public Anchor anchor = Anchor.MIDDLE_CENTER;
	/// <summary>
	/// Moves the object inward from an edge anchor: positive x moves it away from the left or right
	/// edge, and positive y moves it down from the top or up from the bottom. On a centered axis it
	/// is a plain signed shift.
	/// </summary>
	public Vector2 offset = Vector2.zero;
	/// <summary>
	/// When any component is nonzero, this whole vector replaces the measured bounds size in the
	/// anchor math.
	/// </summary>
	public Vector3 size = Vector3.zero;
	//Vector for formats:
	//4x3  1.33333
	//16x10 1.6
	//16x9  1.77778

	public float ratio4x3	 	= 1.0f;
	public float ratio16x11 	= 1.0f;
	public float ratio3x2 		= 1.0f;
	public float ratio16x10 	= 1.0f;
	public float ratio5x3 		= 1.0f;	
	public float ratio1024x600 	= 1.0f;
	public float ratio16x9		= 1.0f;
	
	public Vector3 ratio4x3_v3	 	= Vector3.one;
	public Vector3 ratio16x11_v3 	= Vector3.one;
	public Vector3 ratio3x2_v3 		= Vector3.one;
	public Vector3 ratio16x10_v3 	= Vector3.one;
	public Vector3 ratio5x3_v3 		= Vector3.one;	
	public Vector3 ratio1024x600_v3 = Vector3.one;
	public Vector3 ratio16x9_v3		= Vector3.one;
	
	/// <summary>
	/// When set, AdaptForScreen waits for the end of the frame before measuring bounds.
	/// </summary>
	public bool isWithChilds ; 	



	/// <summary>
	/// Scaling runs first, so the bounds measured afterwards already include the new scale.
	/// </summary>
	private IEnumerator AdaptForScreen(bool isWithChilds){

		// Without the camera singleton there are no anchors or ratio class; the coroutine ends at
		// once, and Start still posts its finished notification.
		if(ScreenAdaptorCamera.instance == null){
			yield break;
		}
		
		if(scaleFormat == ScalingFormat.SCALAR){
			// Other and None match no case, so localScale is left untouched.
			switch(ScreenAdaptorCamera.instance.ScreeenRatio){
			
			case Ratio.Screen4x3:
				transform.localScale = new Vector3(ratio4x3,ratio4x3,ratio4x3);
				break;
				
			case Ratio.Screen16x11 :
				transform.localScale = new Vector3(ratio16x11,ratio16x11,ratio16x11); 
				break;
			
			case Ratio.Screen3x2:
				
				transform.localScale = new Vector3(ratio3x2,ratio3x2,ratio3x2);
				break;
				
			case Ratio.Screen16x10:
				
				transform.localScale = new Vector3(ratio16x10,ratio16x10,ratio16x10);
				break;

			case Ratio.Screen5x3:
				
				transform.localScale = new Vector3(ratio5x3,ratio5x3,ratio5x3);
				break;

				
			case Ratio.Screen1024x600:
				
				transform.localScale = new Vector3(ratio1024x600,ratio1024x600,ratio1024x600);
				break;
				
			case Ratio.Screen16x9:
				
				transform.localScale = new Vector3(ratio16x9,ratio16x9,ratio16x9);
				break;
			}
		}else if(scaleFormat == ScalingFormat.VECTOR3){
			
			switch(ScreenAdaptorCamera.instance.ScreeenRatio){
			
			case Ratio.Screen4x3:
				transform.localScale = ratio4x3_v3;
				break;
				
			case Ratio.Screen16x11 :
				transform.localScale = ratio16x11_v3; 
				break;
			
			case Ratio.Screen3x2:
				
				transform.localScale = ratio3x2_v3;
				break;
				
			case Ratio.Screen16x10:
				
				transform.localScale = ratio16x10_v3;
				break;

			case Ratio.Screen5x3:
				
				transform.localScale = ratio5x3_v3;
				break;

				
			case Ratio.Screen1024x600:
				
				transform.localScale = ratio1024x600_v3;
				break;
				
			case Ratio.Screen16x9:
				
				transform.localScale = ratio16x9_v3;
				break;
			}
		}
		

		
		
		if(isWithChilds){
		//Wait the end of the frame to resolve the children entities first
			yield return new WaitForEndOfFrame();
		}
	
		//Calculate Obejct's Size
		bool enc=false;
		// enc starts false so that the first renderer found sets the box outright instead of
		// growing the default zero-size box at the origin. If no renderer is found, the size stays
		// zero.
		Bounds bounds = new Bounds();
		
		GetBoundWithChildren(transform, ref bounds, ref enc);
		objectSize = bounds.size;
		
		if(this.size != Vector3.zero){
			objectSize = this.size;
		}
		// Each edge anchor moves the object inward by half its size, so its edge rather than its
		// center sits on the view edge. Example: UPPER_LEFT at (-8.89, 5) with size (2, 1) and
		// offset (0.5, 0.25) gives (-7.39, 4.25). MIDDLE_CENTER ignores the size, and z is always
		// kept from the current local position.
		switch (anchor){
			
			case Anchor.UPPER_LEFT:
				anchorPosition = ScreenAdaptorCamera.instance.UpperLeft;
				adaptedPosition = new Vector3(anchorPosition.x + objectSize.x/2 + offset.x,
				                              anchorPosition.y - objectSize.y/2 - offset.y,
				                              transform.localPosition.z);
				break;

			case Anchor.UPPER_CENTER :
				anchorPosition = ScreenAdaptorCamera.instance.UpperCenter;
				adaptedPosition = new Vector3(anchorPosition.x + offset.x,
				                              anchorPosition.y - objectSize.y/2 - offset.y,
				                              transform.localPosition.z);
				break;

			case Anchor.UPPER_RIGHT:
				anchorPosition = ScreenAdaptorCamera.instance.UpperRight;
				adaptedPosition = new Vector3(anchorPosition.x - objectSize.x/2 - offset.x,
				                              anchorPosition.y - objectSize.y/2 - offset.y,
				                              transform.localPosition.z);
				break;

			case Anchor.MIDDLE_LEFT : 
				anchorPosition = ScreenAdaptorCamera.instance.MiddleLeft;
				adaptedPosition = new Vector3(anchorPosition.x + objectSize.x/2 + offset.x,
				                              anchorPosition.y + offset.y,
				                              transform.localPosition.z);
				break;

			case Anchor.MIDDLE_CENTER :
				anchorPosition = ScreenAdaptorCamera.instance.MiddleCenter;
				adaptedPosition = new Vector3(anchorPosition.x + offset.x,
				                              anchorPosition.y + offset.y,
				                              transform.localPosition.z);
				break;

			case Anchor.MIDDLE_RIGHT:

				anchorPosition = ScreenAdaptorCamera.instance.MiddleRight;
				adaptedPosition = new Vector3(anchorPosition.x - objectSize.x/2 - offset.x,
				                              anchorPosition.y + offset.y,
				                              transform.localPosition.z);	
				break;

			case Anchor.BOTTOM_LEFT :
				anchorPosition = ScreenAdaptorCamera.instance.BottomLeft;
				adaptedPosition = new Vector3(anchorPosition.x + objectSize.x/2 + offset.x,
				                              anchorPosition.y + objectSize.y/2 + offset.y,
				                              transform.localPosition.z);
				break;

			case Anchor.BOTTOM_CENTER :
				anchorPosition = ScreenAdaptorCamera.instance.BottomCenter;
				adaptedPosition = new Vector3(anchorPosition.x + offset.x,
				                              anchorPosition.y + objectSize.y/2 + offset.y,
				                              transform.localPosition.z);
				break;

			case Anchor.BOTTOM_RIGHT :
				anchorPosition = ScreenAdaptorCamera.instance.BottomRight;
				adaptedPosition = new Vector3(anchorPosition.x - objectSize.x/2 - offset.x,
					                          anchorPosition.y + objectSize.y/2 + offset.y,
				                              transform.localPosition.z);
				break;
		
		}
		
		transform.localPosition = adaptedPosition;
		yield break;
	}
	
	/// <summary>
	/// Because Start returns IEnumerator, Unity runs it as a coroutine, so the finished
	/// notification waits until AdaptForScreen, including any end-of-frame wait, has completed.
	/// </summary>
	IEnumerator Start () {
		Singleton<NotificationCenter>.instance.PostNotification (this, "ScreenAdaptionStarted");
		yield return StartCoroutine(AdaptForScreen(isWithChilds));
		Singleton<NotificationCenter>.instance.PostNotification (this, "ScreenAdaptionFinished");
	}
	
	/// <summary>
	/// Depth-first walk that grows pBound to cover the world-space renderer bounds of transform and
	/// all its descendants; encapsulate tells whether pBound already holds a real box. An object
	/// tagged ignoreadaptor is skipped together with its whole subtree. Returns whether any
	/// renderer was found in this subtree.
	/// </summary>
	public bool GetBoundWithChildren(Transform transform, ref Bounds pBound, ref bool encapsulate){
		if(transform.gameObject.tag == "ignoreadaptor"){
			return false;
		}
		Bounds currentBounds = new Bounds();
		bool foundBounds = false;
		if(transform.gameObject.renderer != null){
			currentBounds = transform.gameObject.renderer.bounds;
			
			if (encapsulate) {
				pBound.Encapsulate(currentBounds.min);
				pBound.Encapsulate(currentBounds.max);	
			} else {
				// The first box found is copied instead of encapsulated, and the flag is flipped
				// so that later boxes grow it.
				pBound.min = currentBounds.min;
				pBound.max = currentBounds.max;
				encapsulate = true;
			}
			foundBounds = true;
		}
		
		
		foreach(Transform child in transform){
			if (GetBoundWithChildren(child, ref pBound, ref encapsulate)){
				foundBounds = true;
			}
		}
		return foundBounds;
	}
	
	/// <summary>
	/// Reruns scaling and anchoring; because it posts no Started or Finished notification, the
	/// camera's adaptor count is not affected.
	/// </summary>
	public void ResetPosition(bool isWithChilds){
		StartCoroutine(AdaptForScreen(isWithChilds));
	}
}
