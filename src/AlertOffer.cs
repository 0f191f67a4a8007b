/*
 * Builds and shows an offer popup at runtime from cached textures named by an OfferDescr. It makes
 * a background quad sized from its texture and moves the close button to the quad's top-left
 * corner. Show then takes one of two paths. An in-app offer gets a two-state button that starts a
 * purchase. A coin offer has no button action, credits coins when the popup is closed, and is
 * shown once per offer version. The close button's handler, subscribed while enabled, passes
 * whichever onCloseAction Show stored to Close.
 */
using UnityEngine;
using static GameKit;

public class AlertOffer : AlertBase
{
	//GameKit components
	public GKObject closeButton;
	//Offer button
	GameObject bg;
	System.Action onButtonTap;
	Texture2D bgTexture;
	Texture2D buttonNormalTexture;
	Texture2D buttonHoverTexture;
	GKObject buttonNormal;
	GKObject buttonHover;
	//Close
	System.Action onCloseAction;
	
	/// <summary>
	/// Pixels per world unit for the background and button placement, so a 512-pixel-wide texture
	/// becomes 5.12 units wide.
	/// </summary>
	float GK_SCALE = 100f;

		
	void OnEnable()
	{
		if (closeButton != null)
		{
			closeButton.onTap += OnCloseTap;
		}
	}
	
	void OnDisable()
	{
		if (closeButton != null)
		{
			closeButton.onTap -= OnCloseTap;
		}
	}
	
	/// <summary>
	/// Removing a handler that is no longer subscribed does nothing in C#, so unsubscribing here
	/// after OnDisable is harmless.
	/// </summary>
	void OnDestroy()
	{
		if (closeButton != null)
		{
			closeButton.onTap -= OnCloseTap;
		}
	}
	
	/// <summary>
	/// For coin offers the stored action is what credits the coins, so they are granted on close
	/// rather than on open.
	/// </summary>
	void OnCloseTap(GKBase self, int tapcount)
	{
		Close(onCloseAction);
	}
	
	/// <summary>
	/// Finger down shows the hover image at full opacity. Finger up or out fades it over 0.3 s and
	/// deactivates it once the fade completes. The tap handler reads onButtonTap when the tap
	/// happens, so Show can assign it after building the button.
	/// </summary>
	void BuildButton(Texture2D normal, Texture2D hover, float width, float height)
	{				
		CreateButtton ( transform, out buttonNormal, out buttonHover, gameObject.name,
			normal, hover, width, height, -0.02f);
		
		buttonNormal.onFingerUp += (self) => {
			Tween.OpacityTo(new object[]{buttonHover, "to", 0f, "time", 0.3f, "oncomplete", new TweenCallback(delegate() {
				buttonHover.gameObject.SetActive(false);
			})});
		};
		
		buttonNormal.onFingerDown += (self) => {
			buttonHover.gameObject.SetActive(true);
			buttonHover.opacity = 1;
		};
		
		buttonNormal.onFingerOut += (self) => {
			Tween.OpacityTo(new object[]{buttonHover, "to", 0f, "time", 0.3f, "oncomplete", new TweenCallback(delegate() {
				buttonHover.gameObject.SetActive(false);
			})});
		};
		
		buttonNormal.onTap += delegate (GKBase a, int b) {
			if (onButtonTap != null)
				onButtonTap ();
		};
	}
	
	//Show with OfferDescr
	public void Show(bool withPixel, OfferDescr offerDesc)
	{
		// An inactive offer returns before anything is created or opened.
		if (!OffersManager.instance.IsActive(offerDesc))
			return;

		// Without background art nothing is built or opened, for in-app offers as well.
		if (!string.IsNullOrEmpty(offerDesc.offerArtBG))
		{
			bg = GameObject.CreatePrimitive(PrimitiveType.Quad);
			bg.AddComponent<GKObject>();
			bg.name = "background";
			string folderPath = iOSBinding.instance.GetCachesDirectory();
			// The resource key is the caches directory joined with the art name, with ".unity3d"
			// removed.
			string offerArtFilePath = CustomFunctions.CombinePath(folderPath, offerDesc.offerArtBG).Replace(".unity3d", string.Empty);
			bgTexture = AssetBundleManager2.instance.GetResource(offerArtFilePath) as Texture2D;
			bg.transform.parent = transform;
			bg.transform.localPosition = Vector3.zero; 
			bg.renderer.material.shader = Shader.Find("Particles/Alpha Blended");
			bg.layer = LayerMask.NameToLayer("GUI");
			bg.renderer.sharedMaterial.mainTexture = bgTexture;
			// Mesh and collider are sized from texture pixels over GK_SCALE, e.g. an 800x600
			// texture gives an 8x6 quad.
			LevelScroller.NewMesh(bg, bgTexture.width/GK_SCALE, bgTexture.height/GK_SCALE);
			(bg.collider as BoxCollider).size = new Vector3(bgTexture.width/GK_SCALE, bgTexture.height/GK_SCALE, 0.1f);
			Bounds bgBounds = bg.renderer.bounds;
			// Puts the close button on the background's top-left corner, keeping its own z; for an
			// 8x6 background that is (-4, 3).
			Vector3 pos = new Vector3(-bgBounds.size.x/2f, bgBounds.size.y/2f, closeButton.transform.localPosition.z);
			closeButton.transform.localPosition = pos;
			
			if (!string.IsNullOrEmpty(offerDesc.inAppPurchaseID))	//Load button for a inApp alert
			{
				// Both button textures are required; otherwise an in-app offer is never opened.
				if (!string.IsNullOrEmpty(offerDesc.offerArtButtonNormal) && !string.IsNullOrEmpty(offerDesc.offerArtButtonHover))
				{
					string offerArtNormalPath = CustomFunctions.CombinePath(folderPath, offerDesc.offerArtButtonNormal).Replace(".unity3d", string.Empty);
					string offerArtHoverPath = CustomFunctions.CombinePath(folderPath, offerDesc.offerArtButtonHover).Replace(".unity3d", string.Empty);
					buttonNormalTexture = AssetBundleManager2.instance.GetResource(offerArtNormalPath) as Texture2D;
					buttonHoverTexture = AssetBundleManager2.instance.GetResource(offerArtHoverPath) as Texture2D;
					
					BuildButton(buttonNormalTexture, buttonHoverTexture, buttonNormalTexture.width, buttonNormalTexture.height);
					Bounds buttonBounds = buttonNormal.renderer.bounds;
					buttonNormal.transform.parent = transform;
					// Coordinates are pixel offsets of the button's top-left corner from the
					// background's top-left, with y pointing down. Example: background 8x6, button
					// 2x1, coordinates (100, 200) gives x = 1 - 4 + 1 = -2 and y = -(2 - 3 + 0.5)
					// = 0.5.
					buttonNormal.transform.localPosition = new Vector3(offerDesc.coordiantes.x/GK_SCALE - bgBounds.size.x/2f + buttonBounds.size.x/2f, -(offerDesc.coordiantes.y/GK_SCALE - bgBounds.size.y/2f + buttonBounds.size.y/2f), 0);
					buttonNormal.transform.Translate(Vector3.back * 0.3f);
					
					buttonHover.gameObject.SetActive(false);
					
					onButtonTap = delegate ()
					{
						MainMenu.mainMenu.buyCoinsAlert.BuyInApp(offerDesc.GetInApp());
					};
					
					onCloseAction = delegate()
					{
						BooksManager.instance.UpdateNotify();
					};
					
					Open(withPixel);
				}
			}
			else //With Coins
			{
				//Show it one time
				if (string.IsNullOrEmpty(BookStorePrefs.instance.GetString("OfferShowed" + offerDesc.version)))
				{
					// coinsSum is parsed with int.Parse only at close time, so a non-numeric value
					// throws then, before any coins are added.
					onCloseAction = delegate()
					{
						int integerSum = int.Parse(offerDesc.coinsSum);
						UserData.instance.AddCoins(integerSum);
						
						MainMenu.mainMenu.coins.currentCoins = UserData.instance.getCoins();
						BooksManager.instance.UpdateNotify();
					};
					
					//No action by tap
					onButtonTap = null;
					
					Open(withPixel);					
					// The version is marked shown as soon as the alert opens, so a later Show for
					// that version does nothing even if the alert was never closed.
					BookStorePrefs.instance.SetString("OfferShowed" + offerDesc.version, "showed");
				}
			}
		}
	}
	
	/// <summary>
	/// The hover object is a child of the normal object, so it moves with it. It is reset to unit
	/// scale at the normal object's origin, hidden, and shifted hoverZ along its own z axis.
	/// </summary>
	public static void CreateButtton ( Transform parent, out GKObject normalObj, out GKObject hoverObj, string buttonName,
	                                  Texture2D normalTexture, Texture2D pressedTexture, float width, float height, float hoverZ = -0.02f)
	{
		normalObj = GameKitChild.CreateMobileDicedObject( parent, buttonName + "Normal", normalTexture, GameKit.Anchor.CenterCenter, width, height);
		normalObj.gameObject.AddComponent<BoxCollider>();
		normalObj.transform.localPosition = Vector3.zero;			
		normalObj.gameObject.layer = LayerMask.NameToLayer("GUI");
		
		hoverObj = GameKitChild.CreateMobileDicedObject( parent, buttonName + "Pressed" , pressedTexture, GameKit.Anchor.CenterCenter, width, height);
		hoverObj.transform.parent = normalObj.transform; 	//hover from normal
		
		hoverObj.transform.localScale = new Vector3(1f, 1f, 1f);
		hoverObj.transform.localPosition = Vector3.zero;
		
		hoverObj.gameObject.SetActive(false);
		hoverObj.gameObject.transform.Translate(0, 0, hoverZ);
		hoverObj.gameObject.layer = LayerMask.NameToLayer("GUI");
	}
}
