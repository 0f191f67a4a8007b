/*
 * Represents one book on the shelf as a pressable button with normal and hover textures loaded per
 * current language. Initialize stores the book, loads both textures and, only when both load,
 * builds the button pair through CreateButtton and wires finger events. Finger down shows the
 * hover overlay, finger up or out fades it away, and a tap raises OnPressed with the book for the
 * shelf to handle. Textures are released before reloading and when the object is destroyed.
 */
using UnityEngine;
using System;
using SynoTo;

public class SlidingBookShelfItem : MonoBehaviour
{
	[HideInInspector]
	public BookDescr bookDescr;

	Texture2D normal;
	Texture2D hover;

	public GKObject normalObj;
	public GKObject hoverObj;

	public event Action<BookDescr> OnPressed;

	/// <summary>
	/// Releases textures from any earlier call before loading, and reports success only when both
	/// textures were found; a single loaded texture stays held until the next unload.
	/// </summary>
	bool initTextures()
	{
		UnloadAssets();

		var languagesManager = LanguagesManager.sharedObject();

		normal = AssetBundleManager2.instance.LoadResouce(
			languagesManager.currentLanguage + "/" + bookDescr.bookOnShelfNormal) as Texture2D;
		hover = AssetBundleManager2.instance.LoadResouce(
			languagesManager.currentLanguage + "/" + bookDescr.bookOnShelfHover) as Texture2D;

		if (normal != null && hover != null)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	void UnloadAssets()
	{
		if (normal != null)
		{
			AssetBundleManager2.instance.UnloadResourceAsset(normal);
			normal = null;
		}
		if (hover != null)
		{
			AssetBundleManager2.instance.UnloadResourceAsset(hover);
			hover = null;
		}
	}

	void OnDestroy()
	{
		UnloadAssets();
	}

	public void Initialize(BookDescr book)
	{
		bookDescr = book;

		if (initTextures())
		{
			if (normalObj != null)
			{
				// hoverObj is parented under normalObj, so destroying normalObj removes both
				// before they are rebuilt.
				Destroy(normalObj.gameObject);
				normalObj = null;
			}

			// A scale of 0.63 gives a 366.03 × 214.2 button.
			CreateButtton(transform, ref normalObj, ref hoverObj, gameObject.name, normal, hover, false, new Vector2(0.63f, 0.63f));

			normalObj.onFingerUp += delegate(GKBase self)
			{
				// The hover overlay fades out over 0.3 s and is deactivated only once the fade
				// completes.
				Tween.OpacityTo(new object[] 
				                { 
					hoverObj, 
					"to", 
					0f, 
					"time", 
					0.3f, 
					"oncomplete", 
					new TweenCallback(delegate() 
					{ 
						hoverObj.gameObject.SetActive(false); 
					}) 
				});
			};

			normalObj.onFingerDown += delegate(GKBase self)
			{
				hoverObj.gameObject.SetActive(true);
				hoverObj.opacity = 1;
			};

			normalObj.onFingerOut += delegate(GKBase self)
			{
				Tween.OpacityTo(new object[] 
				                { 
					hoverObj, 
					"to", 
					0f, 
					"time", 
					0.3f, 
					"oncomplete", 
					new TweenCallback(delegate() 
					{ 
						hoverObj.gameObject.SetActive(false); 
					}) 
				});
			};

			normalObj.onTap += delegate(
			                                                                        GKBase a, 
			                                                                        int b)
			{
				if (OnPressed != null)
				{
					OnPressed(bookDescr);
				}
			};
		}
	}

	public static void CreateButtton(Transform parent, ref GKObject normalObj, ref GKObject hoverObj, string buttonName, Texture2D normalTexture, Texture2D pressedTexture, bool isScalable, Vector2 scaleFactor, float hoverZ = -0.02f)
	{
		normalObj = GameKitChild.CreateMobileDicedObject(
			parent, 
			buttonName + "Normal", 
			normalTexture, 
			GameKit.Anchor.CenterCenter, 
			581f * scaleFactor.x,
			340f * scaleFactor.y);

		normalObj.gameObject.AddComponent<BoxCollider>();
		normalObj.transform.localPosition = Vector3.zero;
		normalObj.gameObject.layer = LayerMask.NameToLayer("GUI");

		hoverObj = GameKitChild.CreateMobileDicedObject(
			parent, 
			buttonName + "Pressed", 
			pressedTexture, 
			GameKit.Anchor.CenterCenter, 
			581f * scaleFactor.x,
			340f * scaleFactor.y);
		// Parenting hover under normal makes it move and get destroyed with the button, and only
		// normal carries the collider.
		hoverObj.transform.parent = normalObj.transform;
		hoverObj.transform.localScale = new Vector3(1, 1, 1);
		hoverObj.transform.localPosition = Vector3.zero;
		hoverObj.gameObject.SetActive(false);
		// Shifts the overlay by hoverZ along its local z so it does not share depth with the
		// normal image.
		hoverObj.gameObject.transform.Translate(0.0f, 0.0f, hoverZ);
		hoverObj.gameObject.layer = LayerMask.NameToLayer("GUI");
	}
}
