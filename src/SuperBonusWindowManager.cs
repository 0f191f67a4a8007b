/*
 * Lazily created singleton owning one SuperBonusWindow game object. The window is created on the
 * first init or check. The manager passes the fixed Resources texture paths to init, forwards
 * bonus checks, reports the flag and tweens the window in and out. show, hide and Destroy use the
 * window directly, so initSuperBonus or checkSuperBonus must come first. Destroy clears the
 * reference, so the next init or check builds a new window.
 */
using UnityEngine;
using System;

public class SuperBonusWindowManager
{
	SuperBonusWindow suObj;
	
	//singleton
	static SuperBonusWindowManager _instance;
	public static SuperBonusWindowManager instance
	{
		get{ 
			if(_instance == null)
				_instance = new SuperBonusWindowManager();
			return _instance; 
		}
	}
	
	//texture pathes
	string bg = "SuperBonus/window";
	string ok1 = "SuperBonus/ok";
	string ok2 = "SuperBonus/ok_hover";
	string close1 = "SuperBonus/close";
	string close2 = "SuperBonus/close_hover";
	
	public void initSuperBonus(GameObject parent, Vector3 pos)
	{
		if(suObj == null)
		{
			GameObject obj = new GameObject("SuperBonus");
			suObj = obj.AddComponent<SuperBonusWindow>();
		}
		
		// Reparents an existing window too, so repeated calls move it under the new parent at pos.
		suObj.transform.parent = parent.transform;
		suObj.gameObject.transform.parent = parent.transform;
		suObj.gameObject.transform.localPosition = pos;
		suObj.init(bg,ok1,ok2,close1,close2);
	}
	public void checkSuperBonus(string bonusID)
	{
		if(suObj == null)
		{
			GameObject obj = new GameObject("SuperBonus");
			suObj = obj.AddComponent<SuperBonusWindow>();
			// Only a window created by a check gets 0.75 scale here; show later sets the scale
			// explicitly.
			suObj.transform.localScale = new Vector3(0.75f,0.75f,1);
		}
		suObj.startCheck(bonusID);
	}
	public bool isSuperBonusEnabled()
	{
		// Reports false until a window exists, and while its check has not yet succeeded.
		if(suObj == null)
			return false;
		
		return suObj.superBonusEnabled;
	}
	public void show(Vector3 newPos, Vector3 newScale,Action onClose)
	{
		suObj.onClose = onClose;
		suObj.gameObject.transform.localScale = newScale;
		Tween.MoveTo(suObj, "position", newPos,
		             "time", 0.5f);
	}
	public void hide(Vector3 newPos,Action onHide)
	{
		Tween.MoveTo(suObj, "position", newPos,
		             "time", 0.3f,
					 "oncomplete", (TweenCallback)delegate(){
			if(onHide != null)
				onHide();
		});
	}
	public void Destroy()
	{
		GameObject.Destroy(suObj.gameObject);
		suObj = null;
	}
}
