/*
 * Runs a daily-bonus pick-a-chest alert. Start loads the coin amounts from a configured list and
 * wires the chest taps, and each enable resets the chests and reorders the amounts. OnOpen records
 * the server date and shows the balance. The first tap rolls and credits the win once, animates
 * that chest opening and flies a coin along its path. onPopUpMoveComplete then reveals the other
 * chests one at a time, closeChest counts those reveals and schedules Close, and OnHide cancels
 * pending invokes and stops the tweens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AlertDailyBonus : AlertBase
{
	public AlertCallback onSuccess;
	
	/// <summary>
	/// Default amounts. Start replaces them with the comma-separated "dailyBonusCoins" constant.
	/// setRndCoin reads slots 0 to 3 and one slot per viewInfo label, so the list needs at least
	/// four entries and at least as many as viewInfo.
	/// </summary>
	protected int[] additionalCoins = new int[]{5, 10, 15, 30};

	public GKObject popUpCoin;
	
	public GKObject[] chests;
	public GKObject[] chestsOpen;
	public GKObject[] viewInfoBg;
	
	public CoinsView[] viewInfo;
	
	public string[] paths;
	
	public GKText gktitle;
	public GKText gksubtitle;
	
	public CoinsView view;
	public CoinsView popUpCoinView;
	
	public float moveByY;
	
	/// <summary>
	/// Set by the first tap, so later taps are ignored until the next enable clears it.
	/// </summary>
	protected bool chestTapped;
	
	/// <summary>
	/// Index of the tapped chest. setRndCoin moves the won amount into this slot, and
	/// onPopUpMoveComplete skips it when revealing the rest.
	/// </summary>
	protected int choiceIndex;
	
	protected CoreAudio soundCoin;
	
	public string chestOpenSound;
	public string coinsFallSound;
	
	/// <summary>
	/// Counts chests revealed by closeChest and is reset on each enable.
	/// </summary>
	private int closeCounter;
	
	/// <summary>
	/// Ensures the win is rolled and credited only once per showing, even though openChest runs
	/// again for every other chest.
	/// </summary>
	private bool first = true;
	
	void OnEnable()
	{
		CoreText ct = CoreText.sharedObject();
		
		gktitle.text = ct.getCurrentLocale("main_dailybonus_title");
		gktitle.ForceUpdateMesh();
		
		gksubtitle.text = ct.getCurrentLocale("main_dailybonus_subtitle");
		gksubtitle.ForceUpdateMesh();
		
		for(int i = 0; i < chests.Length; i++)
		{
			if(chests[i] != null && chestsOpen[i] != null)
			{
				chests[i].opacity = 1;
				chestsOpen[i].opacity = 0;
			}
		}
		
		chestTapped = false;
		first = true;
		closeCounter = 0;
		
		// Removed before subscribing, so each enable leaves a single call of OnClose and OnHide.
		onClose -= this.OnClose;
		onClose += this.OnClose;
		
		onHide -= this.OnHide;
		onHide += this.OnHide;
		
		// Reorders the amounts by swapping each slot with a randomly picked slot, so the values
		// under the chests can differ between showings.
		System.Random rnd = new System.Random();
		
		int temp = 0;
		
		int len = additionalCoins.Length;
		
		for (int i = 0; i < additionalCoins.Length; i++)
        {
            int random = rnd.Next(0, len-1);
			temp = additionalCoins[random];
            additionalCoins[random] = additionalCoins[i];
            additionalCoins[i] = temp;
        }
	}
	
	private void Start()
	{
		string strConst = ConstantsManager.instance.GetConstant("dailyBonusCoins");
		// Empty entries are dropped. int.Parse throws if any remaining entry is not a whole
		// number, and then handleChestsTap is never reached.
		string[] array1 = strConst.Split(new string[]{","}, System.StringSplitOptions.RemoveEmptyEntries);
		additionalCoins = new int[array1.Length];
		for(int i = 0; i < array1.Length; ++i)
		{
			additionalCoins[i] = int.Parse(array1[i]);
		}
		iOSBinding.instance.Log(array1.Length);
		
		handleChestsTap();
	}
	
	
	public void Show(bool withPixel)
	{
		Open(withPixel);
		OnOpen();
	}
	
	
	protected void OnOpen()
	{
		for(int i = 0; i < chests.Length; i++)
		{
			if(viewInfoBg[i] != null && chestsOpen[i] != null)
				CustomFunctions.SetActiveRecursively(viewInfoBg[i].gameObject, false);
		}
		
		CustomFunctions.SetActiveRecursively(popUpCoin.gameObject, false);
		
		// Stores the server date as text under "DailyBonusDate" each time the alert opens.
		DateTime time = ServerDateTime.GetDateFromServer();
		BookStorePrefs.instance.SetString("DailyBonusDate", time.ToString());
		BookStorePrefs.instance.Save();
		
		// Shows the balance now and rereads it one second later through InvokeUpdateCoins.
		// OnHide's CancelInvoke drops that refresh if the alert hides first.
		view.currentCoins = UserData.instance.getCoins();
		Invoke("InvokeUpdateCoins", 1.0f);
	}
	
	private void InvokeUpdateCoins()
	{
		view.currentCoins = UserData.instance.getCoins();
	}
	
	
	protected void OnClose()
	{
		OnHide();
		MainMenu.mainMenu.CallPlayEvents();
		if(onSuccess != null)
			onSuccess();
	}
	
	
	protected void OnHide()
	{
		// Cancels the pending InvokeUpdateCoins and any delayed Close scheduled by closeChest.
		CancelInvoke();
		
		iOSBinding.instance.Log("dailyBonusAlert: onHide");
		// An exception here is logged and not rethrown, and the steps after the failing one are
		// skipped.
		try
		{
			
			view.stopAnimations();
			popUpCoinView.stopAnimations();
			
			
			for(int i = 0; i < viewInfo.Length; i++)
			{
				if(viewInfo[i] != null)
					viewInfo[i].stopAnimations();
			}
			
			// The main menu counter is refreshed only when its coin is visible.
			if(MainMenu.mainMenu.coins.coin.opacity > 0)
				MainMenu.mainMenu.coins.currentCoins = UserData.instance.getCoins();
			
			for(int i = 0; i < chests.Length; i++)
			{
				Tween.Stop(chests[i]);
				Tween.Stop(viewInfoBg[i]);
			}
			Tween.Stop(popUpCoin);
			iTween.Stop(popUpCoin.transform.parent.gameObject);
		}
		catch(System.Exception e)
		{
			iOSBinding.instance.Log(e.Message + "\n" + e.InnerException + "\n" + e.StackTrace);
		}
	}
	
	
	protected void openChest(int chestIndex, bool close = false)
	{
		// Credits the win before the first animation. The later calls for the other chests pass
		// close=true and find first already false.
		if(first)
		{
			setRndCoin();
			first = false;
		}
		
		// Places the coin's parent at the first point of this chest's path, so the flight in
		// MoveAndAddCoins starts at this chest.
		popUpCoin.transform.parent.localPosition = (iTweenPath.GetPath(paths[chestIndex]))[0];
		
		// The original scale is kept so the squash can be undone. With scale 1×1 the chest goes to
		// 0.7×1.25, then 1.15×0.85, each over 0.3 s, and is reset to 1×1 as the open sprite
		// replaces it.
		float chest_x = chests[chestIndex].transform.localScale.x;
		float chest_y = chests[chestIndex].transform.localScale.y;
		
		if(!close)
		{
			Tween.ScaleTo(chests[chestIndex], "x", 0.7f * chest_x, "y", 1.25f * chest_y, "time", 0.3f, "oncomplete", (TweenCallback) delegate()
			{
				Tween.ScaleTo(chests[chestIndex], "x", 1.15f * chest_x, "y", 0.85f * chest_y, "time", 0.3f, "oncomplete", (TweenCallback) delegate()
				{
					chests[chestIndex].opacity = 0;
					chestsOpen[chestIndex].opacity = 1;
					
					chests[chestIndex].transform.localScale = new Vector3(chest_x, chest_y, 1);
					
					chests[chestIndex].opacity = 0;
					chestsOpen[chestIndex].opacity = 1;
					
					if(soundCoin == null)
						soundCoin = new CoreAudio();
					
					soundCoin.Load(chestOpenSound, view.gameObject, false);
					soundCoin.AudioLoop = false;
					soundCoin.Play();
					
					// The coin flight starts only after the open sprite is shown and the sound has
					// started.
					MoveAndAddCoins(chestIndex);
				});
			});
		}
		else
		{
			closeChest(chestIndex);
		}
	}
	
	public void Close()
	{
		base.Close(() => {});
	}
	
	protected void closeChest(int chestIndex)
	{
		// Scheduling only on exactly the second reveal means Close runs three seconds after it. A
		// third or later reveal schedules nothing more.
		closeCounter++;
		
		if(closeCounter == 2)
			Invoke("Close", 3);
		
		// Starts the label background at zero scale, pops it to 1.2 over 0.25 s, then settles it
		// at 1.0 over 0.2 s.
		viewInfoBg[chestIndex].transform.localScale = new Vector3(0, 0, 0);
		
		CustomFunctions.SetActiveRecursively(viewInfoBg[chestIndex].gameObject, true);
		Tween.ScaleTo(viewInfoBg[chestIndex], "x", 1.2f, "y", 1.2f, "z", 1.2f, "time", 0.25f, "oncomplete", (TweenCallback) delegate()
		{
			Tween.ScaleTo(viewInfoBg[chestIndex], "x", 1.0f, "y", 1.0f, "z", 1.0f, "time", 0.2f);
		});
	}
	
	
	protected void MoveAndAddCoins(int chestIndex)
	{
		// Hides the coin and its counter, activates them, then fades both in over 0.5 s after a
		// 0.5 s delay. Once visible, the coin flies along the chest's path for 1 s, and iTween
		// then calls onPopUpMoveComplete on this object.
		popUpCoin.opacity = 0;
		
		popUpCoinView.setOpacityTo(0.0f, 0.0f, 0.0f, null);
		
		CustomFunctions.SetActiveRecursively(popUpCoin.gameObject, true);
		
		popUpCoinView.setOpacityTo(1.0f, 0.5f, 0.5f, null);
		Tween.OpacityTo(popUpCoin, "to", 1.0f, "time", 0.5f, "delay", 0.5f, "oncomplete", (TweenCallback) delegate()
		{
			iTween.MoveTo(popUpCoin.transform.parent.gameObject, iTween.Hash("path", iTweenPath.GetPath(paths[chestIndex]), "time", 1.0f, "isLocal", true, "easeType", iTween.EaseType.easeOutCubic, "oncomplete", "onPopUpMoveComplete", "oncompletetarget", gameObject));
		});
	}
	
	protected IEnumerator onPopUpMoveComplete()
	{
		// Hides the flown coin, plays the coin-fall sound, sets the counter to the amount shown in
		// the popup, then reveals each unchosen chest 0.3 s apart.
		CustomFunctions.SetActiveRecursively(popUpCoin.gameObject, false);
		
		
		if(soundCoin == null)
			soundCoin = new CoreAudio();
		
		soundCoin.Load(coinsFallSound, view.gameObject, false);
		soundCoin.AudioLoop = false;
		soundCoin.Play();
		
		view.setCoins(popUpCoinView.currentCoins);
		
		for(int i = 0; i < chests.Length; i++)
		{
			if(i == choiceIndex) continue;
			
			openChest(i, true);
			
			yield return new WaitForSeconds(0.3f);
		}
	}
	
	protected void setRndCoin()
	{
		int coins = 0;
		// The roll picks a slot: below 8 gives slot 0, 8 to 12 slot 1, 13 to 16 slot 2, and
		// anything higher slot 3. For example, a roll of 10 picks additionalCoins[1].
		int rnd = iOSBinding.instance.getRandom(1, 20);
		
		if(rnd < 8)
			coins = additionalCoins[0];
		else if(rnd < 13)
			coins = additionalCoins[1];
		else if(rnd < 17)
			coins = additionalCoins[2];
		else
			coins = additionalCoins[3];

		// Granting bonus
		if(!BookStorePrefs.instance.HasKey("IsOneTimeReadBonusGived"))
		{
			// When the one-time key is absent, the rolled amount is replaced by OneTimeReadCoins.
			// The key is then saved, so this replacement happens only once per stored prefs.
			coins = ABTestPushParser.instance.OneTimeReadCoins;
			BookStorePrefs.instance.SetInt("IsOneTimeReadBonusGived", 1);
			BookStorePrefs.instance.Save();
		}
		
		// The popup counter shows the amount credited here, before any animation runs.
		popUpCoinView.currentCoins = coins;
		Analytics.instance.LogEvent("Coins", "daily bonus", coins.ToString(), AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA | AnalyticsType.HISTORY, false);
		UserData.instance.AddCoins(coins);
		
		// Marks each label thin and fills the unchosen ones. If another slot holds the won amount,
		// it is swapped into the chosen slot. With amounts {5,10,15,30}, choiceIndex 2 and a win
		// of 5, slot 0 swaps with slot 2 to give {15,10,5,30}, so the chosen chest shows 5 and the
		// others show 15, 10 and 30.
		for(int i = 0; i < viewInfo.Length; i++)
		{
			viewInfo[i].isThin = true;
			if(additionalCoins[i] == coins && i != choiceIndex) 
			{	
				int additCoinsTemp = additionalCoins[i];
				additionalCoins[i] = additionalCoins[choiceIndex];
				additionalCoins[choiceIndex] = additCoinsTemp;
				
				viewInfo[choiceIndex].currentCoins = additCoinsTemp;
			}
			
			if(i == choiceIndex) continue;
			
			viewInfo[i].currentCoins = additionalCoins[i];
		}
	}
	
	protected void handleChestsTap()
	{
		// Wired once from Start. The handler looks up the chest's index and ignores every tap
		// after the first until OnEnable clears chestTapped.
		for(int i = 0; i < chests.Length; i++)
		{
			GKObject chest = chests[i];
			if(chest != null)
				chest.onTap += delegate( GKBase a, int b )
				{
					if(chestTapped) return;
						
					choiceIndex = Array.IndexOf(chests, chest);
						
					openChest(choiceIndex);
						
					chestTapped = true;
				};
		}
	}
}
