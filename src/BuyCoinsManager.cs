/*
 * Loads the scene holding the buy-coins alert additively on first use, then finds the AlertKiosk
 * in it and shows its coins tab. Init hands a callback to the Initialise coroutine, which runs it
 * once loading ends; ShowAlertBuyCoins supplies the callback that locates, caches and shows the
 * kiosk.
 */
using UnityEngine;
using System;
using System.Collections;

public class BuyCoinsManager : Singleton<BuyCoinsManager>
{
	private Action onInit = null;
	private AlertBuyCoins2 alertBuyCoins = null;
	private AlertKiosk alertKiosk = null;

	private bool initInProgress = false;


	public void Init(Action onFinish)
	{
		base.Init();
		Debug.Log("BuyCoinsManager Init ");
		if (alertKiosk != null)
		{
			if (onFinish != null)
				onFinish();
		}
		else
		{
			// A pending callback is replaced, not queued: if a second call arrives while the scene
			// loads, its coroutine exits at the initInProgress check, and only this latest
			// callback runs when the first load ends.
			if (onFinish != null)
				onInit = onFinish;
			StartCoroutine(Initialise());
		}		
	}

	private IEnumerator Initialise()
	{
		if (initInProgress)
		{
			yield break;
		}
		initInProgress = true;
		Debug.Log("BuyCoinsManager Initialise start ");
		
		AsyncOperation asyncOp = Application.LoadLevelAdditiveAsync("AlertBuyCoins");
		while(!asyncOp.isDone)
			yield return null;
		
		
		if (onInit != null)
		{
			onInit();
			onInit = null;
		}
		Debug.Log("BuyCoinsManager Initialise end ");
		initInProgress = false;
	}

	public void ShowAlertBuyCoins(EnvironmentType pctype, bool withpixel = true)
	{
			Debug.Log("ShowAlertBuyCoins start");
			Init(() =>
		     {
					Debug.Log("ShowAlertBuyCoins onFinish " +(alertKiosk == null));
					// alertKiosk is cached only here, so until a kiosk has been found, each Init
					// starts another scene load unless one is already running.
					if(alertKiosk == null)
					{
						alertKiosk = GameObject.FindObjectOfType<AlertKiosk>();
					}
					if(alertKiosk != null)
					{
						switch(pctype)
						{
									case EnvironmentType.BOOKSTORE:
										break;
									case EnvironmentType.INSIDE_BOOK:
										alertKiosk.gameObject.SetActive(true);
										break;
									case EnvironmentType.EURO:
										UnityEngine.Debug.LogError("AlertBuyCoins not awailable for EURO menu");
										break;
									case EnvironmentType.RUSSIAN:
										UnityEngine.Debug.LogError("AlertBuyCoins not awailable for RUSSIAN menu");
										break;
									default:
										break;
						}
						// Show runs for every type, including the two that just logged an error;
						// only INSIDE_BOOK also activates the kiosk object first.
						alertKiosk.Show(withpixel, AlertKioskTabType.BUY_COINS, pctype);
					}
			});
			// The callback may run later, from the coroutine, so this line can log before it.
			Debug.Log("ShowAlertBuyCoins end");
	}
}
