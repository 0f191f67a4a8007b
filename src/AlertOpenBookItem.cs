/*
 * Animates one book cover in the open-books alert. Refresh loads the cover for the current
 * language, rebuilds the masked cover object, and adds glow and shadow children under it. It then
 * starts a glow pulse, a delayed pop-in scale and a tilt sway with a random angle and period. pos
 * must be set before Initialize, because Initialize, Shake and the pop-in all read it. This
 * component holds the loaded cover texture and releases it through AssetBundleManager2 before
 * reloading and on destroy.
 */
using UnityEngine;
using System.Collections;
using static GameKit;
				
public class AlertOpenBookItem : MonoBehaviour {
	
	//Locale variables
	Vector3 buttonScale = Vector3.zero;
	
	//Parent data
	[HideInInspector]
	public BookDescr bookDescr;
	public Texture2D glow;
	public Texture2D shadowLeft;
	public Texture2D shadowRight;

	Texture2D normal;
	public bool isLeftShadow;
	
	
	//Parent Init
	[HideInInspector]
	public GKObject normalObj;
	[HideInInspector]
	public GKObject glowObj;
	[HideInInspector]
	public GKObject shadowObj;
		
	IEnumerator glowCoroutine;
		
	public BookPosition pos;

	
	/// <summary>
	/// Releases the previous cover before loading the texture at currentLanguage + "/" + iconPath.
	/// Returns false when no texture loads.
	/// </summary>
	bool initTextures()
	{
		buttonScale = new Vector3(0.4748f, 0.7f, 1f); 
		
		UnloadAssets();
				
		LanguagesManager lm = LanguagesManager.sharedObject();		
		normal = AssetBundleManager2.instance.LoadResouce(lm.currentLanguage + "/" + bookDescr.iconPath) as Texture2D;						
		
		if (normal != null)
		{
			return true;
		}
		return false;
	}
		
	public void Initialize(BookDescr book) {
		Refresh(book);
		gameObject.transform.localPosition = pos.position;
		gameObject.transform.localEulerAngles = pos.rotation;
	}
	
	/// <summary>
	/// Unity does not restart stopped coroutines on re-enable, so a re-enabled item stays still
	/// until Refresh runs again.
	/// </summary>
	void OnDisable(){
		StopAllCoroutines();
	}
	
	public void Refresh (BookDescr book)
	{
		bookDescr = book;
		
		// When loading fails, nothing new is built.
		if (initTextures ())
		{
			if (normalObj != null)
			{
				// Glow and shadow holders are parented under the cover, so destroying the cover
				// removes them too.
				Destroy(normalObj.gameObject);
				normalObj = null;
			}
			
			CreateBook ( transform, out normalObj, gameObject.name,
					normal, 
					false,
					buttonScale,
					512f, 512f, "BookMask",
					-0.02f);
			
			// Angle is the sway in degrees either side of pos.rotation. Time is both a full glow
			// cycle and one half-swing of the sway.
			float angle = Random.Range(1f, 5f);
			float time = Random.Range(2f, 5f);
			Debug.Log ("Random " + gameObject.name + " Time = " + time + " Angle" + angle);
			
			/*Light*/
			glowObj = CreateGlow ("glow", glow);
			glowCoroutine = Glow(time);
			shadowObj = CreateShadow();
			/*Animation*/
			StartCoroutine(glowCoroutine);
			StartCoroutine(Scale(0.5f, gameObject, pos.scale, 1f));
			StartCoroutine(Shake(angle, time));
		}
		
	}
	/// <summary>
	/// The mask is loaded from maskPath when one is given. An empty path or a failed load falls
	/// back to an unmasked cover. The cover gets a collider, sits at the parent origin, is scaled
	/// by scaleFactor and is placed on the GUI layer.
	/// </summary>
	public static void CreateBook ( Transform parent, out GKObject normalObj,
			string buttonName,
			Texture2D normalTexture, 
			bool isScalable,
			Vector3 scaleFactor,
			float width, float height,
			string maskPath,
			float hoverZ = -0.02f)
	{
		Texture2D mask = null;
		if ( !string.IsNullOrEmpty ( maskPath))
		{
			mask = AssetBundleManager2.instance.LoadResouce(maskPath) as Texture2D;
		}

		if ( mask != null)
		{
			normalObj = GameKitChild.CreateMobileDicedObject( parent, buttonName + "Normal", normalTexture, 
					GameKit.Anchor.CenterCenter, width, height, mask);
		}
		else
		{
			normalObj = GameKitChild.CreateMobileDicedObject( parent, buttonName + "Normal", normalTexture, 
					GameKit.Anchor.CenterCenter, width, height);
		}

		normalObj.gameObject.AddComponent<BoxCollider>();
		normalObj.transform.localPosition = Vector3.zero;
		normalObj.transform.localScale = scaleFactor;
		normalObj.gameObject.layer = LayerMask.NameToLayer("GUI");
	}
	
	/// <summary>
	/// Loops until stopped, splitting each cycle evenly, e.g. time 4 gives 2 s fading in and 2 s
	/// fading out.
	/// </summary>
	IEnumerator Glow(float time)
	{
		while (true)
		{
			yield return StartCoroutine(GlowIn( time/2f ));
			yield return StartCoroutine(GlowOut( time/2f ));
		}
	}
	
	/// <summary>
	/// Eases with a quarter sine wave, so halfway through (t = 0.5) opacity is about 0.71. Stops as
	/// soon as glowObj is gone.
	/// </summary>
	IEnumerator GlowIn(float time)
	{
		float _time = 0f;
		while (_time <= time)
		{
			if (glowObj != null)
			{
				float t = _time/time;
				t = Mathf.Sin(t * Mathf.PI * 0.5f);
				glowObj.opacity = Mathf.Lerp(0f, 1f, t);
				_time += Time.deltaTime;
			}
			else
				yield break;
			yield return null;
		}
	}
	
	IEnumerator GlowOut(float time)
	{	
		float _time = 0f;
		while (_time <= time)
		{
			if (glowObj != null)
			{
				float t = _time/time;
				t = Mathf.Sin(t * Mathf.PI * 0.5f);
				glowObj.opacity = Mathf.Lerp(1f, 0f, t);
				_time += Time.deltaTime;
			}
			else
				yield break;
			yield return null;
		}
	}
	
	/// <summary>
	/// t runs from 1 down to 0 in each loop. The first loop therefore sweeps from the right tilt to
	/// the left tilt, and the second sweeps back, each taking `time` seconds.
	/// </summary>
	IEnumerator Shake(float zAngle, float time)
	{
		Vector3 leftAngle = (pos.rotation + new Vector3(0f, 0f, -zAngle));
		Vector3 rightAngle = (pos.rotation + new Vector3(0f, 0f, zAngle));		
		float originalTime = time;

		
		while(true)
		{
			while (time > 0)
			{	
				time -= Time.deltaTime;				
				transform.localEulerAngles = Vector3.Lerp(leftAngle, rightAngle, time/originalTime);
				yield return null;
			}
			
			time = originalTime;
			while (time > 0)
			{
				time -= Time.deltaTime;
				transform.localEulerAngles = Vector3.Lerp(rightAngle, leftAngle, time/originalTime);
				yield return null;
			}
			
			time = originalTime;			
			yield return null;
		}
	}
	
	/// <summary>
	/// The holder's offset (x ±0.2, y -0.2, z 0.07) is set while it is a child of this object.
	/// Re-parenting keeps its world position, after which the shadow follows the cover. It needs
	/// normalObj, so it must run after CreateBook.
	/// </summary>
	GKObject CreateShadow()
	{
		GKObject shadow = null;
		GameObject shadowParent = new GameObject("shadow");
		shadowParent.transform.parent = transform;
		if (isLeftShadow)
		{
			shadow = GameKitChild.CreateMobileObject( transform, "shadow", shadowLeft, GameKit.Anchor.CenterCenter);
			shadow.transform.localScale *= 0.8f;
			shadowParent.transform.localPosition = Vector3.zero + new Vector3(-0.2f, -0.2f, 0.07f);
		}
		else 
		{
			shadow = GameKitChild.CreateMobileObject( transform, "shadow", shadowRight, GameKit.Anchor.CenterCenter);
			shadow.transform.localScale *= 0.8f;
			shadowParent.transform.localPosition = Vector3.zero + new Vector3(0.2f, -0.2f, 0.07f);
		}
		shadow.opacity = 0.5f;
		shadowParent.transform.parent = normalObj.transform;
		shadow.transform.parent = shadowParent.transform;		
		shadow.transform.localPosition = Vector3.zero;
		shadow.gameObject.layer = LayerMask.NameToLayer("GUI");
		return shadow;
	}
	
	/// <summary>
	/// Uses the same holder pattern as the shadow, with scale 0.69 and z offset 0.05 against the
	/// shadow's 0.07.
	/// </summary>
	GKObject CreateGlow(string name, Texture2D texture)
	{
		GKObject glow = GameKitChild.CreateMobileObject( transform, name, texture, GameKit.Anchor.CenterCenter);
		GameObject glowParent = new GameObject(name);
		glowParent.transform.parent = transform;
		glow.transform.localScale *= 0.69f;
		glowParent.transform.localPosition = Vector3.zero + new Vector3(0f, 0f, 0.05f);
		glowParent.transform.parent = normalObj.transform;
		glow.transform.parent = glowParent.transform;
		glow.transform.localPosition = Vector3.zero;
		glow.gameObject.layer = LayerMask.NameToLayer("GUI");
		return glow;
	}
	
	void OnDestroy()
	{
		UnloadAssets();
	}
	
	/// <summary>
	/// Releases only the cover texture; the glow, shadow and mask textures are not released here.
	/// </summary>
	void UnloadAssets()
	{
		if (normal != null)
		{
			AssetBundleManager2.instance.UnloadResourceAsset(normal);
			normal = null;
		}
		
			
	}
	
	/// <summary>
	/// Hides this object first, then waits for the delay. It grows to 110% of targetScale over
	/// twice the given time and settles to targetScale over the time. Example: time 0.5, delay 1
	/// gives 1 s hidden, 1 s growing, 0.5 s settling.
	/// </summary>
	protected IEnumerator Scale( float time, GameObject player, Vector3 targetScale, float delay = 0)
	{
		transform.localScale = Vector3.zero;
		
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);	
		}
		
		Vector3 originalScale = player.transform.localScale;
		float originalTime = time;
		time *= 2f;
		while (time > 0)
		{
			time -= Time.deltaTime;
			player.transform.localScale = Vector3.Lerp(targetScale * 1.1f, originalScale, time/(originalTime * 2));
			yield return null;
		}
		
		time = originalTime;		
		originalScale = targetScale * 1.1f;
		
		while (time > 0)
		{
			time -= Time.deltaTime;
			player.transform.localScale = Vector3.Lerp(targetScale, originalScale, time/originalTime);
			yield return null;
		}
		
		yield break;
	}
}
