/*
 * Stretches four border strips to the adapted screen size when the "ScreenAdaptionFinished"
 * notification arrives. It also resets their texture tiling so the pattern repeats along each edge
 * and is not stretched. The component subscribes while enabled and unsubscribes on both disable
 * and destroy.
 */
using UnityEngine;

public class CristmasBorder : MonoBehaviour
{	
	public GameObject	topLine;
	public GameObject	bottomLine;
	public GameObject	leftLine;
	public GameObject	rightLine;
	
	public Material		topMaterial;
	public Material		bottomMaterial;
	public Material		leftMaterial;
	public Material		rightMaterial;
	
	public float tileRatio = 1.5f;
	
	Vector2	tileSize;
			
	void OnEnable()
	{
		NotificationCenter.instance.AddObserver(this, "ScreenAdaptionFinished");
	}
	
	void OnDisable()
	{
		NotificationCenter.instance.RemoveObserver(this, "ScreenAdaptionFinished");
	}

	void OnDestroy()
	{
		NotificationCenter.instance.RemoveObserver(this, "ScreenAdaptionFinished");
	}
	/// <summary>
	/// The top and bottom strips get the screen width on x. The left and right strips get the
	/// screen height on y. Their other axes are kept.
	/// </summary>
	void ScreenAdaptionFinished() 
	{
		Transform	topTransform	= topLine.gameObject.transform;
		Transform	bottomTransform = bottomLine.gameObject.transform;
		Transform	leftTransform	= leftLine.gameObject.transform;
		Transform	rightTransform	= rightLine.gameObject.transform;
		
		Vector3		topOriginalScale		= topTransform.localScale;
		Vector3		bottomOriginalScale		= bottomTransform.localScale;
		Vector3		leftOriginalScale		= leftTransform.localScale;
		Vector3		rightOriginalScale		= rightTransform.localScale;
		
		float width		= ScreenAdaptorCamera.ScreenWidth;
		float height	= ScreenAdaptorCamera.ScreenHeight;
		
		topTransform.localScale		= new Vector3(width, topOriginalScale.y, topOriginalScale.z);
		bottomTransform.localScale	= new Vector3(width, bottomOriginalScale.y, bottomOriginalScale.z);
		leftTransform.localScale	= new Vector3(leftOriginalScale.x, height, leftOriginalScale.z);
		rightTransform.localScale	= new Vector3(rightOriginalScale.x, height, rightOriginalScale.z);
		
		topMaterial.mainTextureScale	= Vector2.one;
		bottomMaterial.mainTextureScale	= Vector2.one;
		leftMaterial.mainTextureScale	= Vector2.one;
		rightMaterial.mainTextureScale	= Vector2.one;
		// The tile length comes from the left strip's x scale, which this method never changes.
		// Repeated calls therefore give the same tiling.
		tileSize	=	new Vector2(leftOriginalScale.x * tileRatio, leftOriginalScale.x);
		
		float uvMultiplier = 0.7f;
		
		// Sets the repeat count along each edge. Example: a left x scale of 0.2 with tileRatio 1.5
		// gives a 0.3 tile; on a width of 6 that is 6 / 0.3 × 0.7 = 14 repeats.
		topMaterial.mainTextureScale	= new Vector2(width / tileSize.x * uvMultiplier, 1);
		bottomMaterial.mainTextureScale	= new Vector2(width / tileSize.x *uvMultiplier, 1);
		// The side strips use the same tile length against the height, so all edges share one
		// pattern size.
		leftMaterial.mainTextureScale	= new Vector2(1, height / tileSize.x * uvMultiplier);
		rightMaterial.mainTextureScale	= new Vector2(1, height / tileSize.x * uvMultiplier);		
	}
}
