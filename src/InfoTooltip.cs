/*
 * Shows a text tooltip on a background stretched to fit the text, fading both in. HideText fades
 * the whole object out and destroys it.
 */
using UnityEngine;

public class InfoTooltip : MonoBehaviour {

	public GKBase	self;
	public GKText	gktext;
	public Texture2D tooltipImage;
	public float divide = 1;
	public float scale = 1;

	public float addHeight;
	[HideInInspector] public Vector3 position;

	private GKObject		bg;
	public void ShowText( string text ){
		self.opacity = 0;
		gktext.opacity = 0;
		CustomFunctions.SetActiveRecursively( gameObject, true );
		gktext.mesh = null;
		gktext.text = text;
		// Rebuilding the mesh now makes the bounds below match the new text. Example: a mesh 0.5
		// high at scale 1 gives 0.5 × 3.68421 + 0.51 ≈ 2.35, which is above 2, so the whole
		// tooltip moves up 0.17.
		gktext.ForceUpdateMesh();
		gktext.opacity = 0;
		Vector3 localPosition = gktext.transform.localPosition;
		localPosition.y = position.y - 0.2f;
		gktext.transform.localPosition = localPosition;
		float height = gktext.mesh.bounds.size.y * gktext.transform.localScale.y * 3.68421f + 0.51f;
		// This padding is added after the height is measured, so it leaves the background size
		// unchanged.
		gktext.text += " \n                                                                        ";
		gktext.align = TextAlignment.Center;
		
		// The middle column is 29 wide and the middle row is height / scale + addHeight tall. A
		// height of exactly 2 gets neither nudge below.
		bg = GameKitChild.CreateMobileDicedObject( transform, "info-tooltip-bg", tooltipImage,
			GameKit.Anchor.TopCenter, 3, 3, new float[] { 1f, 29f, 1f }, new float[] { 1f, height / scale + addHeight, 1f} );
		bg.transform.localPosition = position;
		if (height < 2)
		{
			bg.transform.position += new Vector3(0, 0.065f, 0);
		}
		bg.gameObject.layer = 8;
		bg.opacity = 0;
		if (height > 2)
		{
			gameObject.transform.position += new Vector3(0, 0.17f, 0);
		}
		Tween.OpacityTo( gktext, "to", 1, "time", 0.5f, "delay", 0.1f );
		Tween.OpacityTo( bg, "to", 1, "time", 0.5f, "delay", 0.1f );
	}
	
	public void HideText(){
		Tween.Stop( gktext );
		Tween.Stop( bg );
		Tween.OpacityTo( self, "to", 0, "time", 0.5f, "recursively", true, "activate", true, "oncomplete", new TweenCallback( delegate() {
			Object.Destroy( gameObject );
		}));
	}
}
