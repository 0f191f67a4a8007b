/*
 * Builds a popup from five Resources textures: a background plus close and ok buttons. Each
 * button's hover image is a child object shown on finger down and faded out over 0.3 s on finger
 * up or out. Tapping either button calls the single onClose action. Separately, startCheck runs a
 * coroutine that fetches a JSON reply from a web service and sets superBonusEnabled from its
 * "value" field. isChecking prevents overlapping requests. OnDestroy destroys the created objects
 * and unloads the textures.
 */
using UnityEngine;
using static GameKit;
using System.Collections;
using System.Collections.Generic;
using System;
public class SuperBonusWindow : MonoBehaviour
{
	/// <summary>
	/// Written only by bool.TryParse, which stores false when the value does not parse.
	/// </summary>
	public bool superBonusEnabled = false;
	
	bool isChecking = false;
	
	//images
	public Texture2D bg;
	public Texture2D close1;
	public Texture2D close2;
	public Texture2D ok1;
	public Texture2D ok2;
	
	//GKObject
	public GKObject bgObj;
	public GKObject close1Obj;
	public GKObject close2Obj;
	public GKObject ok1Obj;
	public GKObject ok2Obj;
	
	//delegate
	public Action onClose;
	
	/// <summary>
	/// Each call loads the textures, creates a fresh set of child objects and attaches new
	/// handlers.
	/// </summary>
	public void init(string bgString, string ok1String, string ok2String, string close1String, string close2String)
	{
		//loading textures
		bg = Resources.Load(bgString) as Texture2D;
		close1 = Resources.Load(close1String) as Texture2D;
		close2 = Resources.Load(close2String) as Texture2D;
		ok1 = Resources.Load(ok1String) as Texture2D;
		ok2 = Resources.Load(ok2String) as Texture2D;
		//creating gk objects
		bgObj = createGK(gameObject.transform,"bg",bg);
		// Colliders go on the background and the two normal buttons; the hover images get none.
		bgObj.gameObject.AddComponent<BoxCollider>();
		close1Obj = createGK(gameObject.transform,"close_normal",close1);
		close1Obj.transform.localPosition = new Vector3(-4.64f, 4.1f, -0.1f);
		close1Obj.gameObject.AddComponent<BoxCollider>();
		// Parented to the normal button at z -0.1, so the hover image follows it and draws in
		// front.
		close2Obj = createGK(close1Obj.transform,"close_hover",close2);
		close2Obj.transform.localPosition = new Vector3(0f, 0f, -0.1f);
		close2Obj.gameObject.SetActive(false);
		ok1Obj = createGK(gameObject.transform,"ok_normal",ok1);
		ok1Obj.transform.localPosition = new Vector3(0f, -2.79f, -0.1f);
		ok1Obj.gameObject.AddComponent<BoxCollider>();
		ok2Obj = createGK(ok1Obj.transform,"ok_hover",ok2);
		ok2Obj.transform.localPosition = new Vector3(0f, 0f, -0.1f);
		ok2Obj.gameObject.SetActive(false);
		
		//delegates for close buttons
		close1Obj.onFingerUp += delegate (GKBase self){
			// The hover image is deactivated only in the tween's completion, after it has faded to
			// zero.
			Tween.OpacityTo(close2Obj, "to", 0f,
			                "time", 0.3f,
							"oncomplete", (TweenCallback)delegate(){
				close2Obj.gameObject.SetActive(false);
			});
		};
		close1Obj.onFingerDown += delegate (GKBase self){
			// Shows the hover image at full opacity at once, with no fade in.
			close2Obj.gameObject.SetActive(true);
			close2Obj.opacity = 1;
		};
		close1Obj.onFingerOut += delegate (GKBase self){
			Tween.OpacityTo(close2Obj, "to", 0f,
			                "time", 0.3f,
							"oncomplete", (TweenCallback)delegate(){
				close2Obj.gameObject.SetActive(false);
			});
		};
		
		//delegates for ok buttons
		ok1Obj.onFingerUp += delegate (GKBase self){
			Tween.OpacityTo(ok2Obj, "to", 0f,
			                "time", 0.3f,
							"oncomplete", (TweenCallback)delegate(){
				ok2Obj.gameObject.SetActive(false);
			});
		};
		ok1Obj.onFingerDown += delegate (GKBase self){
			ok2Obj.gameObject.SetActive(true);
			ok2Obj.opacity = 1;
		};
		ok1Obj.onFingerOut += delegate (GKBase self){
			Tween.OpacityTo(ok2Obj, "to", 0f,
			                "time", 0.3f,
							"oncomplete", (TweenCallback)delegate(){
				ok2Obj.gameObject.SetActive(false);
			});
		};
		
		//delegates ok and close
		close1Obj.onTap += delegate (GKBase a, int b){
			if(onClose != null)
				onClose();
		};
		ok1Obj.onTap += delegate (GKBase a, int b){
			if(onClose != null)
				onClose();
		};
	}
	public GKObject createGK(Transform parent,string name,Texture2D resource)
	{
		GKObject obj = GameKitChild.CreateMobileObject(parent, name, resource, GameKit.Anchor.CenterCenter);
		obj.gameObject.layer = LayerMask.NameToLayer("GUI");
		return obj;
	}
	public void startCheck(string bonusID)
	{
		// While a request is running, further checks are ignored.
		if(!isChecking)
			StartCoroutine(checkSuperBonus(bonusID));
	}
	public IEnumerator checkSuperBonus(string bonusID)
	{
		isChecking = true;
		WWW www = new WWW("http://bonus.example/wp-admin/admin-ajax.php?action=appsmetadata&name=" + bonusID);
		yield return www;
		try
		{
			// A null or empty error string means the request succeeded.
			if (www.error == null || www.error.Length == 0)
			{
				// A reply that is not a JSON object or lacks a key throws. The catch below then
				// logs it and leaves superBonusEnabled unchanged.
				Hashtable result = JSON.JsonDecode(www.text) as Hashtable;
				string name = result["name"].ToString();
				string value = result["value"].ToString();
				bool.TryParse(value,out superBonusEnabled);
			}
			 
		}
		catch (Exception e)
		{
			Singleton<iOSBinding>.instance.Log("Exception: "+e.InnerException);
		    Singleton<iOSBinding>.instance.Log("Exception Message: " + e.Message);
		}
		www.Dispose();
		
		// Waits one frame before allowing the next check.
		yield return null;
		isChecking = false;
	}
	void OnDestroy()
	{
		// Destroys the child objects first, then unloads the five textures loaded by init.
		Singleton<iOSBinding>.instance.Log("OnDestroy: "+name);
		Destroy(bgObj);
		Destroy(close1Obj);
		Destroy(close2Obj);
		Destroy(ok1Obj);
		Destroy(ok2Obj);
		//release textures
		Resources.UnloadAsset(bg);
		Resources.UnloadAsset(close1);
		Resources.UnloadAsset(close2);
		Resources.UnloadAsset(ok1);
		Resources.UnloadAsset(ok2);
	}
}
