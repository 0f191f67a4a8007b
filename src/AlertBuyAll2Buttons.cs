/*
 * Alert with two buttons, one for buying everything and one for restoring purchases. Each tap
 * closes the alert and, 0.5 s later, opens a parent gate. Passing the gate shows a progress dialog
 * and logs an analytics event. Failing it does nothing, because no failure callback is passed.
 * Open replaces the base version: it fades out the menu controls, builds a background from
 * Resources, slides the alert in and dims the screen with the overlay.
 */
using UnityEngine;
using ParentControl;

public class AlertBuyAll2Buttons : AlertBase
{
	public GKText gkTextButton1;
	public GKText gkTextButton2;

	public GKObject restore;
	public GKObject buyAll;
	
	void AlertPCOpen()
	{
		ParentControlManager.instance.ShowParentControl(EnvironmentType.BOOKSTORE, delegate() {
			EtceteraAndroid.showProgressDialog(string.Empty, string.Empty);
			// After the buy gate passes, the main menu's buy-book alert is unblocked. The restore
			// path blocks this alert instead.
			MainMenu.mainMenu.buyBookAlert.blockScreen(false);

			Analytics.instance.LogEvent("Buy All", "state", "passes parent gate", AnalyticsType.FLURRY, false);
	    }, null, false);
	}

    void AlertPCOpenRestore()
    {
        ParentControlManager.instance.ShowParentControl(EnvironmentType.BOOKSTORE, delegate() {
            this.blockScreen(true);
            Analytics.instance.LogEvent("Restore purchase", AnalyticsType.FLURRY, false);
            EtceteraAndroid.showProgressDialog(string.Empty, string.Empty);
        }, null, false);
    }
	
	void OnEnable()
	{
		CoreText coreText = CoreText.sharedObject();
		
		gkTextButton2.text = coreText.getCurrentLocale("main_buy20restore");
		gkTextButton2.ForceUpdateMesh();
		
		gkTextButton1.text = coreText.getCurrentLocale("main_buy20all");
		gkTextButton1.ForceUpdateMesh();
		
		// Removing before adding keeps exactly one subscription, however often the object is
		// enabled.
		restore.onTap -= OnRestoreTap;
		restore.onTap += OnRestoreTap;
		
		buyAll.onTap -= OnBuyAllTap;
		buyAll.onTap += OnBuyAllTap;
	}

	private void OnRestoreTap(GKBase a, int b)
	{
		Close(null);
		// The gate is opened by name 0.5 s after closing so the two transitions do not overlap.
		Invoke("AlertPCOpenRestore", 0.5f);
	}

	private void OnBuyAllTap(GKBase a, int b)
	{
		Close(null);
		Invoke("AlertPCOpen", 0.5f);
	}

	public override void Open(bool withPixel = true)
	{
		// While another alert is open, this call does nothing.
		if (AlertBase.isOtherAlertOpen)
			return;

		if (MainMenu.mainMenu != null)
		{
			Tween.OpacityTo(new object[] {
						MainMenu.mainMenu.parentControl,
						"to",
						0,
						"time",
						0.5f
					});
			Tween.OpacityTo(new object[] {
						MainMenu.mainMenu.parentControlAndroid,
						"to",
						0,
						"time",
						0.5f
					});
			Tween.OpacityTo(new object[] {
						MainMenu.mainMenu.buyCoins,
						"to",
						0,
						"time",
						0.5f
					});
			Tween.OpacityTo(new object[] {
						MainMenu.mainMenu.buyCoinsAndroid,
						"to",
						0,
						"time",
						0.5f
					});
			MainMenu.mainMenu.coins.setOpacityTo(0.0f, 0.5f, 0f, null);
		}
		
		// If the background texture is not found, no background object is made, but the alert
		// still opens.
		texture = Resources.Load(background) as Texture2D;
		if (texture != null)
		{
			float width = scale.x;
			float height = scale.y;
			Vector3 position = new Vector3(0.0f, 0.0f, 0.0f);
			// The background is a single-tile diced object sized to the alert's scale and placed
			// on the GUI layer, with an enabled BoxCollider.
			gkbg = GameKitChild.CreateMobileDicedObject(transform, "background", texture, GameKit.Anchor.CenterCenter, 1, 1, new float[] { width }, new float[] { height });
			gkbg.transform.localPosition = position;
			gkbg.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			gkbg.gameObject.layer = LayerMask.NameToLayer("GUI");

			BoxCollider boxCollider = gkbg.gameObject.AddComponent<BoxCollider>();
			boxCollider.enabled = true;

			gkbg.gameObject.SetActive(true);
		}  
				
		CustomFunctions.SetActiveRecursively(this.gameObject, true);

		if (blockPixel != null)
            CustomFunctions.SetActiveRecursively(blockPixel.gameObject, false);

		Tween.MoveTo(new object[] {
						base.gameObject,
						"position",
						showPosition,
						"time",
						0.5f
					});
		// Any running overlay tween is stopped and opacity reset to 0 before fading to 0.7 over
		// moveTime.
		Tween.Stop(pixel);
		pixel.opacity = 0.0f;
		CustomFunctions.SetActiveRecursively(pixel.gameObject, true);
		Tween.OpacityTo(new object[] {
						pixel,
						"to",
						0.7f,
						"time",
						moveTime
					});
		// The open callback and background music start as soon as the tweens begin, not when they
		// finish.
		callOnOpen();
		playBgMusic();
	}
}
