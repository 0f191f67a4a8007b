/*
 * Shows a text bubble that follows a 3D object. ShowText or ShowText1 sets the text, sizes a diced
 * background to the text height and fades it in. Update then keeps the bubble over the object each
 * frame by mapping its position through both cameras. HideText fades it out and destroys it.
 */
using UnityEngine;

public class TalkTooltip : MonoBehaviour 
{
	public enum Side
	{
		left,
		right
	}

	public GKBase self;
	public GKText gktext;
	
	public Camera twodCamera;
	
	public Camera threedCamera;

	public Texture2D tooltipImage;

	
	/// <summary>
	/// left mirrors the whole tooltip horizontally and moves the text to the other offset.
	/// </summary>
	public Side side = Side.right;
	public float scale = 1.0f;
    public float addWidth = 0;
    public float addHeight = 0;
	
	Transform bindObject;
	Vector3 deltaPosition;
	
	GKObject bg;
	
	/// <summary>
	/// bindObject must be non-null, because Update reads its position every frame after this call.
	/// </summary>
	public void ShowText(Transform bindObject, Vector3 deltaPosition, string text)
	{
		this.bindObject = bindObject;
		this.deltaPosition = deltaPosition;
		
		self.opacity = 0;
		gktext.opacity = 0;
		CustomFunctions.SetActiveRecursively(this.gameObject, true);

		gktext.mesh = null;
		gktext.text = text;
		gktext.ForceUpdateMesh();

		// Background height comes from the text height, rounded to hundredths: a mesh height of 2
		// with y scale 0.5 gives 2 × 0.5 × 1.15 − 0.3 = 0.85.
		var vscale = Mathf.Round(100*((float)(gktext.mesh.bounds.size.y * gktext.transform.localScale.y * 1.15f) - 0.3f))/100;

        // The middle entries of the scale arrays carry the extra width and height, and vscale is
        // divided by scale.
        bg = GameKitChild.CreateMobileDicedObject(transform, "info-tooltip-bg", tooltipImage,
		                          				  GameKit.Anchor.TopCenter, 3, 3,
		                          				  new float[] { 1, 1.2f + addWidth, 1 },
		                          				  new float[] { 1, vscale/scale + addHeight, 1 });
		
		bg.transform.localPosition = new Vector3(0, 0.2f);
		bg.gameObject.layer = 8;
		bg.opacity = 0;
		
		Vector3 textScale = gktext.transform.localScale;
		
		// The tooltip is mirrored with x scale -1 while the text's x scale is made negative, so
		// the two flips cancel for text under this transform. The text then sits at 2.81 × scale
		// instead of 0.24 × scale.
		if(side == Side.left)
		{
			transform.localScale = new Vector3(-1, 1, 1);
			textScale.x = -Mathf.Abs(textScale.x);
			gktext.transform.localPosition = GetPos(new Vector3(2.81f*scale, gktext.transform.localPosition.y, -0.1f));
		}
		else
		{
			transform.localScale = new Vector3(1, 1, 1);
			textScale.x = Mathf.Abs(textScale.x);
            gktext.transform.localPosition = GetPos(new Vector3(0.24f * scale, gktext.transform.localPosition.y, -0.1f));
		}
		
		gktext.transform.localScale = textScale;

        Tween.OpacityTo(self, "to", 1, "time", 0.5f, "delay", 0.1f, "recursively", true);
		
	}

    /// <summary>
    /// Works like ShowText but also widens the text's maxWidth and the background by
    /// addToTextWidth. Because maxWidth grows by that amount on each call, repeated calls keep
    /// widening it.
    /// </summary>
    public void ShowText1(Transform bindObject, Vector3 deltaPosition, string text,float addToTextWidth,float addToTextHeight)
    {
        this.bindObject = bindObject;
        this.deltaPosition = deltaPosition;

        self.opacity = 0;
        gktext.opacity = 0;
        CustomFunctions.SetActiveRecursively(this.gameObject, true);

        gktext.mesh = null;
        gktext.text = text;
        gktext.maxWidth += addToTextWidth;
        gktext.ForceUpdateMesh();

        var vscale = Mathf.Round(100 * ((float)(gktext.mesh.bounds.size.y * gktext.transform.localScale.y * 1.15f) - 0.3f)) / 100;

        bg = GameKitChild.CreateMobileDicedObject(transform, "info-tooltip-bg", tooltipImage,
                                                  GameKit.Anchor.TopCenter, 3, 3,
                                                  new float[] { 1,1.2f + addWidth+addToTextWidth, 1 },
                                                  new float[] { 1, vscale / scale + addHeight, 1 });

        bg.transform.localPosition = new Vector3(0, 0.2f);
        bg.gameObject.layer = 8;
        bg.opacity = 0;

        Vector3 textScale = gktext.transform.localScale;

        if(side == Side.left)
        {
        	transform.localScale = new Vector3(-1, 1, 1);
        	textScale.x = -Mathf.Abs(textScale.x);
        	gktext.transform.localPosition = GetPos(new Vector3(2.81f*scale + addToTextWidth, gktext.transform.localPosition.y, -0.1f));
        }
        else
        {
        transform.localScale = new Vector3(1, 1, 1);
        textScale.x = Mathf.Abs(textScale.x);
        gktext.transform.localPosition = GetPos(new Vector3(0.24f * scale, gktext.transform.localPosition.y, -0.1f));
        }

        gktext.transform.localScale = textScale;

        Tween.OpacityTo(self, "to", 1, "time", 0.5f, "delay", 0.1f, "recursively", true);

    }
	
	public void HideText()
	{
		// Fades the whole tooltip out over half a second and destroys its GameObject when the fade
		// ends.
		Tween.OpacityTo(self, "to", 0, "time", 0.5f, "recursively", true, "activate", true, "oncomplete", new TweenCallback(()=>{
            Object.Destroy(this.gameObject);
        }));
	}
	
	void Update()
	{
		// The 3D camera's viewport coordinates become a world point for the 2D camera, so the
		// tooltip stays over the object as either camera moves.
		transform.position = GetPos(twodCamera. ViewportToWorldPoint(threedCamera.WorldToViewportPoint(bindObject.position + deltaPosition)));
	}
	
	Vector3 GetPos(Vector3 v)
    {
	return v;
}


}
