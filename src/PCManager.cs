/*
 * Makes sure the "ParentControl" scene is loaded additively, then sets up and opens one
 * AlertParentControl chosen for the given environment. Init runs its callback at once when
 * controls are already cached. Otherwise it stores the callback and starts the load, and
 * Initialise runs the callback once loading is done. ShowAlertParentControl passes all its work as
 * that callback, so controls are searched for only after the scene exists.
 */
using UnityEngine;
using System.Collections;
using System;

public class PCManager : Singleton<PCManager>
{
	/// <summary>
	/// Holds a single pending callback; an Init call made while a load is still running replaces
	/// it.
	/// </summary>
	private Action onInit;
	private AlertParentControl[] alertParentControls;
	private AlertParentControl tempParentControl;
	
	public void Init(Action onFinish)
	{
		base.Init();
		Debug.Log("PCManager Init ");
		// alertParentControls is filled only inside ShowAlertParentControl's callback, so the
		// first call always loads the scene.
		if (alertParentControls != null && alertParentControls.Length > 0 && alertParentControls[0] != null)
		{
			if (onFinish != null)
			{
				onFinish();
			}
		}
		else
		{
			if (onFinish != null)
			{
				onInit = onFinish;
			}
			StartCoroutine(Initialise());
		}
	}
	
	/// <summary>
	/// Waits frame by frame until the load completes, then runs the callback and clears it so it
	/// fires only once.
	/// </summary>
	IEnumerator Initialise()
	{
		Debug.Log("PCManager Initialise start ");
		AsyncOperation asyncOp = Application.LoadLevelAdditiveAsync("ParentControl");
		while (!asyncOp.isDone )
		{
			yield return null;
		}
		if (onInit != null)
		{
			onInit();
			onInit = null;
		}
		Debug.Log("PCManager Initialise end ");
	}

	public void ShowAlertParentControl(EnvironmentType pctype,bool withpixel = true, Action onSuccess = null, Action onFail = null)
	{
		Debug.Log("PCManager start");
		Init(()=>{
		
			// Searches again when the cache is empty or its first control was destroyed; Unity's
			// == treats destroyed objects as null.
			if (alertParentControls == null || alertParentControls.Length == 0 || alertParentControls[0] == null)
			{
				alertParentControls = FindObjectsOfType<AlertParentControl>();
			}
		
			if (alertParentControls != null)
			{
				
				// Controls are chosen by GameObject name, and the last match wins. BOOKSTORE and
				// INSIDE_BOOK also move and scale the main control; EURO and RUSSIAN only select
				// theirs. For any other value, the control selected on an earlier call stays in
				// tempParentControl.
				switch(pctype)
				{
				case EnvironmentType.BOOKSTORE:
                    
					foreach (AlertParentControl a in alertParentControls)
					{
						if (a.gameObject.name=="AlertParentControl_main")
						{
							tempParentControl=a;
						}
					}
					tempParentControl.transform.parent.position = new Vector3 (0,0,-14);
					tempParentControl.transform.localScale = Vector3.one * 1.2f;
					tempParentControl.hidePosition = new Vector3(0,-16,0);
					tempParentControl.showPosition = new Vector3(0,0,0);
					tempParentControl.tempHidePosition = new Vector3(0,-16,0);
					break;
				case EnvironmentType.INSIDE_BOOK:
					foreach (AlertParentControl a in alertParentControls)
					{
						if (a.gameObject.name=="AlertParentControl_main")
						{
							tempParentControl=a;
						}
					}
					tempParentControl.transform.parent.position = new Vector3 (20,0,-4);
					tempParentControl.gameObject.transform.localScale = new Vector3 (0.8f,0.8f,1);
					tempParentControl.hidePosition = new Vector3(0,-16,0);
					tempParentControl.showPosition = new Vector3(0,0,0);
					tempParentControl.tempHidePosition = new Vector3(0,-16,0);
					break;
				case EnvironmentType.EURO:
					foreach (AlertParentControl a in alertParentControls)
					{
						if (a.gameObject.name=="AlertParentControl_euro")
						{
							tempParentControl=a;
						}
					}
					break;
				case EnvironmentType.RUSSIAN:
					foreach (AlertParentControl a in alertParentControls)
					{
						if (a.gameObject.name=="AlertParentControl_rus")
						{
							tempParentControl=a;
						}
					}
					break;
					
				}
				// The wrappers check for null, so callers may leave out either callback.
				tempParentControl.onSuccess = new AlertCallback(() => { if (onSuccess != null) onSuccess(); });
				tempParentControl.onFailed = new AlertCallback(() => { if (onFail != null) onFail(); });
				tempParentControl.Open(true);
			}
		});
		
		// Logged as soon as Init returns, which can be before the callback runs while the scene is
		// still loading.
		Debug.Log("PCManager end");
	}

	
}
