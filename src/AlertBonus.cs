/*
 * Plays a bonus reward sequence. A chest squashes and opens, then a coin pops up and flies into a
 * coin counter, which then shows the new total. OnEnable picks one of three modes from
 * MainMenu.auth_type: 0 is a login bonus shown now, -1 is a login bonus hidden until after a hide,
 * and any other value is a promo bonus. The first two modes set auth_type to 1. OnOpen starts the
 * chest tween chain, which ends in MoveAndAddCoins, and that schedules Close three seconds after
 * the coin lands. Closing and hiding both fade out the overlay, restore the main menu controls and
 * refresh its coin count.
 */
using UnityEngine;

public class AlertBonus : AlertBase
{
	public AlertCallback onSuccess;

	public GKObject popUpCoin;
	public GKObject chest;
	public GKObject chestOpen;
	public GKText gktitle;
	public GKText gksubtitle;
	public CoinsView view;
	public CoinsView popUpCoinView;

	public float moveByY;

	public AlertBuyCoins buyCoins;

	public string coinsFallSound;
    public string chestOpenSound;

    protected bool openAfterHide;
	protected bool isPromo;
	protected CoreAudio soundCoin;

	protected bool isAuthOnLoad;

	private Vector3 pcInitPosition;

	void OnEnable()
	{
		// The popup coin's starting position is kept so every run of the animation restarts from
		// the same place.
		pcInitPosition = popUpCoin.transform.localPosition;
		isAuthOnLoad = false;
		openAfterHide = false;
		onOpen += OnOpen;
		onClose += OnClose;
		onHide += OnHide;

		string title = "main_bonus_title";
		string subtitle = "main_bonus_subtitle";

		popUpCoinView.gameObject.SetActive(true);
		if (MainMenu.auth_type == 0)
		{
			isAuthOnLoad = true;
			isHide = false;
			openAfterHide = false;
			isPromo = false;

			popUpCoinView.currentCoins = UserData.instance.userAuthCoins;
			// The counter starts at the total minus the login bonus so it can count up by the
			// bonus. With 150 coins and a bonus of 50, the counter starts at 100 and the popup
			// shows 50.
			view.currentCoins = UserData.instance.getCoins() - UserData.instance.userAuthCoins;

			// Setting auth_type to 1 sends any later enable into the promo branch.
			MainMenu.auth_type = 1;
		}
		else if (MainMenu.auth_type == -1)
		{
			isHide = true;
			openAfterHide = true;
			isPromo = false;

			popUpCoinView.currentCoins = UserData.instance.userAuthCoins;
			view.currentCoins = UserData.instance.getCoins() - UserData.instance.userAuthCoins;

			MainMenu.auth_type = 1;
		}
		else
		{
			title = "main_bonus_title_promo";
			subtitle = "main_bonus_subtitle_promo";
			isHide = true;
			openAfterHide = false;
			isPromo = true;

			// A negative coin total leaves the counter at whatever value it already held.
			if (UserData.instance.getCoins() >= 0)
			{
				view.currentCoins = UserData.instance.getCoins();
			}
		}

		CoreText coreText = CoreText.sharedObject();
		if (gktitle != null)
		{
			gktitle.text = coreText.getCurrentLocale(title);
			gktitle.ForceUpdateMesh();
		}

		if (gksubtitle != null)
		{
			// The login bonus amount fills placeholder {0} of the localized subtitle in every
			// mode.
			gksubtitle.text = string.Format(coreText.getCurrentLocale(subtitle), UserData.instance.userAuthCoins);
			gksubtitle.ForceUpdateMesh();
		}

		// The popup coin stays invisible until the chest opens, and the closed chest sprite is
		// shown.
		popUpCoin.opacity = 0;
		popUpCoinView.setOpacityTo(0, 0, 0, null);

		chest.opacity = 1;
		chestOpen.opacity = 0;

	}

	void OnDisable()
	{
		onOpen -= OnOpen;
		onClose -= OnClose;
		onHide -= OnHide;
	}

	protected void OnOpen()
	{
		popUpCoin.transform.localPosition = pcInitPosition;
		// The base scale is captured first so the tween chain can return to it. After a 1 s delay
		// the chest squashes to 0.7x by 1.25y over 0.3 s, then stretches to 1.15x by 0.85y over
		// 0.15 s, then eases back.
		float chest_x = chest.transform.localScale.x;
		float chest_y = chest.transform.localScale.y;
		Tween.ScaleTo(new object[] {
			chest,
			"x",
			0.7f * chest_x,
			"y",
			1.25f * chest_y,
			"time",
			0.3f,
			"delay",
			1.0f,
			"oncomplete",
			new TweenCallback(delegate() {
				Tween.ScaleTo(new object[] {
					chest,
					"x",
					1.15f * chest_x,
					"y",
					0.85f * chest_y,
					"time",
					0.15f,
					"oncomplete",
					new TweenCallback(delegate() 
					{

                        // A single CoreAudio is created on first use and reused for both the chest
                        // sound and the coin sound.
                        if (soundCoin == null)
                            soundCoin = new CoreAudio();
                        soundCoin.Load(chestOpenSound, view.gameObject, false);
                        soundCoin.AudioLoop = false;
                        soundCoin.Play();
                        // The open chest replaces the closed one by swapping opacity, not by
                        // swapping objects.
                        chest.opacity = 0;
                        chestOpen.opacity = 1;

	                    Tween.ScaleTo(new object[] {
	                        chest,
	                        "x",
	                        chest_x,
	                        "y",
	                        chest_y,
	                        "time",
	                        0.3f
	                                  });
	                    
						MoveAndAddCoins();
					})
				});
            })
        });
	}

	private void hidePixelNewFunction()
	{
		// Stops any running overlay tween so this fade-out does not compete with a fade-in still
		// in progress.
		Tween.Stop(pixel);
		Tween.OpacityTo(new object[]
		{
			pixel,
			"to",
			0f,
			"time",
			moveTime,
			"oncomplete",
			new TweenCallback(delegate()
			{
				// isOpen is cleared only after the fade finishes, not when the close starts.
				isOpen = false;
				if (pixel != null)
				{
					CustomFunctions.SetActiveRecursively(pixel.gameObject, false);
				}
				if (MainMenu.mainMenu != null)
				{
					// Fades the main menu's parent-control, buy-coins and coin views back to full
					// over 0.5 s.
					Tween.OpacityTo(new object[]
					{
						MainMenu.mainMenu.parentControl,
						"to",
						1,
						"time",
						0.5f
					});
					Tween.OpacityTo(new object[]
					{
						MainMenu.mainMenu.parentControlAndroid,
						"to",
						1,
						"time",
						0.5f
					});
					Tween.OpacityTo(new object[]
					{
						MainMenu.mainMenu.buyCoins,
						"to",
						1,
						"time",
						0.5f
					});
					Tween.OpacityTo(new object[]
					{
						MainMenu.mainMenu.buyCoinsAndroid,
						"to",
						1,
						"time",
						0.5f
					});
					MainMenu.mainMenu.coins.setOpacityTo(1f, 0.5f, 0f, null);
				}
			})
		});
	}

	protected void OnClose()
	{
		hidePixelNewFunction();

        // The menu counter is updated only while its coin is visible.
        if (MainMenu.mainMenu.coins.coin.opacity > 0.0f)
        {
            MainMenu.mainMenu.coins.currentCoins = UserData.instance.getCoins();
        }

		// Only the login-on-load mode triggers the menu's play events on close or hide.
		if (isAuthOnLoad)
		{
			MainMenu.mainMenu.CallPlayEvents();
		}

        // Closing reports onSuccess, but hiding does not.
        if (onSuccess != null)
            onSuccess();
	}

	protected void OnHide()
	{
		hidePixelNewFunction();

		if (MainMenu.mainMenu.coins.coin.opacity > 0.0f)
		{
			MainMenu.mainMenu.coins.currentCoins = UserData.instance.getCoins();
		}

		if (isAuthOnLoad)
		{
			MainMenu.mainMenu.CallPlayEvents();
		}
	}

	public override void Hide()
	{
		base.Hide();
	}

	/// <summary>
	/// A parameterless overload is needed because Invoke("Close", 3.0f) calls a method by name with
	/// no arguments.
	/// </summary>
	private void Close()
	{
		Close(delegate() {  });
	}

	protected void MoveAndAddCoins()
	{
		popUpCoin.transform.localPosition = pcInitPosition;
		// The scale is read before the tweens change it so it can be restored when the coin lands.
		Vector3 pcInitScale = popUpCoin.transform.localScale;
		CustomFunctions.SetActiveRecursively(popUpCoin.gameObject, true);
		popUpCoinView.setOpacityTo(1, 0.4f, 0, null);
		Tween.OpacityTo(new object[] {
			popUpCoin,
			"to",
			1,
			"time",
			0.4f
		});
		Tween.ScaleTo(new object[] {
			popUpCoin,
			"x",
			1f,
			"y",
			1f,
			"time",
			0.4f
		});
		// Over 0.4 s the coin rises to moveByY while it fades in and scales to 1.
		Tween.MoveTo(new object[] {
			popUpCoin,
			"y",
			moveByY,
			"time",
			0.4f,
			"oncomplete",
			new TweenCallback(delegate() 
			{
				// After a 0.8 s pause, the coin shrinks back and flies to the counter's coin
				// height at x 0.
				Tween.ScaleTo(new object[] {
					popUpCoin,
					"x",
					pcInitScale.x,
					"y",
					pcInitScale.y,
					"time",
					0.4f,
					"delay", 0.8f,
				});
				Tween.MoveTo(new object[] {
					popUpCoin,
					"y",
					view.coin.transform.localPosition.y,
					"x",
					0f,
					"time",
					0.4f, 
					"delay",
					0.8f,
					"oncomplete",
					new TweenCallback(delegate() {
						if (soundCoin == null)
							soundCoin = new CoreAudio();
						soundCoin.Load(coinsFallSound, view.gameObject, false);
						soundCoin.AudioLoop = false;
						soundCoin.Play();
						CustomFunctions.SetActiveRecursively(popUpCoin.gameObject, false);
						popUpCoin.transform.localScale = pcInitScale;
						popUpCoin.transform.localPosition = pcInitPosition;
						// Passes the gap between the stored total and the displayed count. For
						// example, 150 − 100 gives 50.
						view.setCoins(UserData.instance.getCoins() - view.currentCoins);
						// The alert closes itself 3 s after the coins land.
						Invoke("Close", 3.0f);
					})
				});
			})
		});
	}
}
