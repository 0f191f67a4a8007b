/*
 * Shows the coin purchase alert. Each enable refreshes the coin view from UserData, resets
 * boughtMonetCount and sets the localized title. While enabled, OnClose copies the balance to the
 * main menu counter and releases the screen block.
 */
using System;
using UnityEngine;

public class AlertBuyCoins : AlertBase
{
	public GKText gktitle;
	public GKText gkenterPromo;
	public GKObject enterPromo;
	public GKObject buy200;
	public GKObject buy600;
	public GKObject buy1200;
	public CoinsView view;
	public AlertPromo alertPromo;

	public AlertCallback onSuccess;

	public AlertCallback onFailed;
	
	public int boughtMonetCount;

	private void Start()
	{
		buy200.onTap += delegate
		{
		};
		buy600.onTap += delegate
		{
		};
		buy1200.onTap += delegate
		{
		};
	}

	private void OnEnable()
	{
		view.currentCoins = Singleton<UserData>.instance.getCoins();
		boughtMonetCount = 0;
		CoreText coreText = CoreText.sharedObject();
		gktitle.text = coreText.getCurrentLocale("main_buycoins_title");
		gktitle.ForceUpdateMesh();
		onClose = (AlertCallback)Delegate.Combine(onClose, new AlertCallback(OnClose));
	}

	private void OnDisable()
	{
		// Delegate.Remove matches by target and method, so a new delegate for OnClose removes the
		// one added in OnEnable.
		onClose = (AlertCallback)Delegate.Remove(onClose, new AlertCallback(OnClose));
	}

	protected void OnClose()
	{
		MainMenu.mainMenu.coins.currentCoins = Singleton<UserData>.instance.getCoins();
		blockScreen(false);
	}
}
