/*
 * Runs the purchase dialog for one book. It offers payment with in-game coins, a real-money store
 * purchase behind a parent check, and another reading option chosen from ABTestPushParser
 * settings. OnEnable fills the price, banner and titles from bookItem each time the alert is
 * shown, so bookItem must be set before activation. OnOpen then lays out the buttons according to
 * inAppList and the user's coin balance. Start wires the three buttons to buyBookToBucks,
 * buyBookToCoins and OneTimeRead, which report results through onSuccess or onFailed. OnDisable
 * undoes what OnEnable created: the banner object, the loaded texture and the onOpen and onClose
 * handlers.
 */
using System;
using UnityEngine;

public class AlertBuyBook : AlertBase
{
	public GKText gktitle;
	public GKText buyToBucksTitle;
	public GKText buyToCoinsTitle;
	public GKText buyToCoinsTitleInactive;
	public GKText buyToCoinsStaticText;
	public GKText oneTimeReadText_title;
	public GKText oneTimeReadText_coins;
	public GKObject buyToBucks;
	public GKObject buyToCoins;
	public GKObject buyToCoinsInactive;
	public GKObject buyToCoinIcon;
	public GKObject oneTimeRead;
	public GKObject oneTimeRead_coin;
	public GameObject Icon;
	public GameObject daysCounter;
	public GKText daysCounterText;
	public TreeAnim animatedTree;

	[HideInInspector]	
	public BookDescr bookItem;

	[HideInInspector]	
	public bool isBuyToCoins;

	public AlertCallback onSuccess;
	
	/// <summary>
	/// Invoked by OnBuyFailed. The real-money button handler replaces it with a closure that closes
	/// this alert, which discards any callback assigned before.
	/// </summary>
	public AlertCallback onFailed;
	
	protected GKObject gkIcon;

	protected Texture2D iconTexture;
	
	/// <summary>
	/// Coin cost copied from bookItem.coinsCost in OnEnable; it is compared with the user's balance
	/// and deducted on a coin purchase.
	/// </summary>
	private int price;

	private void Start()
	{
		buyToBucks.onTap += delegate
		{
			playBtnClickMusic();
			// The store purchase runs only after the parent control check calls its first
			// callback, and only when the device reports an internet connection; otherwise the
			// connection error alert opens and this one closes.
			Singleton<ParentControl.ParentControlManager>.instance.ShowParentControl(EnvironmentType.BOOKSTORE, delegate
			{
				onFailed = delegate
				{
					Close();
				};
				if(Singleton<iOSBinding>.instance.hasInternetConnection())
				{
					buyBookToBucks();
				}
				else
				{
					MainMenu.mainMenu.alertConnectionError.Open();
					Close();
				}
			}, delegate
			{
				// The other callback given to ShowParentControl moves this alert to the coins
				// alert's hide position instead of closing it.
				MainMenu.mainMenu.buyBookAlert.transform.localPosition = MainMenu.mainMenu.buyCoinsAlert.hidePosition;
			}, true);
		};
		buyToCoins.onTap += delegate
		{
			playBtnClickMusic();
			buyBookToCoins();
		};
		oneTimeRead.onTap += delegate
		{
			OneTimeRead();
		};
	}

	private void OnEnable()
	{
		price = bookItem.coinsCost;
		buyToCoinsStaticText.text = price.ToString();
		buyToCoinsStaticText.ForceUpdateMesh();
		isBuyToCoins = false;
		LanguagesManager languagesManager = LanguagesManager.sharedObject();
		// The banner is loaded per language from Resources, so language "ru" with path "X" loads
		// "ru/X". A missing asset yields null, and the banner is then skipped.
		iconTexture = Resources.Load(languagesManager.currentLanguage + "/" + bookItem.buyBookBannerPath) as Texture2D;
		Singleton<iOSBinding>.instance.Log(bookItem.buyBookBannerPath);
		if(iconTexture != null)
		{
			Texture2D mask = Resources.Load("BannerMask") as Texture2D;
			// The banner is masked and sized 801 by 493 before being scaled by 1.44; OnDisable
			// destroys this object and unloads the texture.
			gkIcon = GameKitChild.CreateMobileDicedObject(Icon.transform, "gkicon", iconTexture, GameKit.Anchor.TopLeft, 801f, 493f, mask);
			gkIcon.transform.localPosition = new Vector3(0f, 0f, 0f);
			gkIcon.transform.localScale = new Vector3(1.44f, 1.44f, 1f);
			gkIcon.gameObject.layer = LayerMask.NameToLayer("GUI");
			gkIcon.gameObject.SetActive(true);
		}
		// The coin icon's x offset depends on the language, 0.79 for ru and 0.4 otherwise, and its
		// y and z stay unchanged.
		if(languagesManager.currentLanguage == "ru")
		{
			buyToCoinIcon.transform.localPosition = new Vector3(0.79f, buyToCoinIcon.transform.localPosition.y, buyToCoinIcon.transform.localPosition.z);
		}
		else
		{
			buyToCoinIcon.transform.localPosition = new Vector3(0.4f, buyToCoinIcon.transform.localPosition.y, buyToCoinIcon.transform.localPosition.z);
		}
		CoreText coreText = CoreText.sharedObject();
		gktitle.text = coreText.getCurrentLocale(bookItem.sceneName) + coreText.getCurrentLocale("main_buybook_title");
		gktitle.ForceUpdateMesh();
		int num = price;
		// Integer arithmetic divides before multiplying, so anything below a whole hundred is
		// dropped. A price of 250 gives 250/100 = 2, times 33 = 66, shown as "66 RUB"; any price
		// under 100 shows 0.
		string realPrice = num / 100 * 33 + " ";
		buyToBucksTitle.text = coreText.getCurrentLocale("main_buybook_buytobucks_title") + realPrice + "RUB";
		buyToBucksTitle.ForceUpdateMesh();
		buyToCoinsTitle.text = coreText.getCurrentLocale("main_buybook_buytocoins_title");
		buyToCoinsTitle.ForceUpdateMesh();
		buyToCoinsTitleInactive.text = coreText.getCurrentLocale("main_buybook_buytocoins_title");
		buyToCoinsTitleInactive.ForceUpdateMesh();
		// Handlers are added on every enable and removed in OnDisable, so each showing registers
		// them once.
		onClose += OnClose;
		onOpen += OnOpen;
		// When inAppList has entries, the real-money button is hidden and the coin button is
		// centred; OnOpen repeats this and then shifts the buttons again.
		if(Singleton<BooksManager>.instance.inAppList.Count > 0)
		{
			buyToBucks.gameObject.SetActive(false);
			Vector3 localPosition = buyToCoins.transform.localPosition;
			localPosition.x = 0f;
			buyToCoins.transform.localPosition = localPosition;
		}
	}

	private void OnDisable()
	{
		if(gkIcon != null)
		{
			UnityEngine.Object.Destroy(gkIcon.gameObject);
		}
		if(iconTexture != null)
		{
			Resources.UnloadAsset(iconTexture);
		}
		onClose -= OnClose;
		onOpen -= OnOpen;
	}

	protected void OnOpen()
	{
		Singleton<Analytics>.instance.LogEvent("Buy book alert open", "book", bookItem.name, AnalyticsType.LOCALYTICS | AnalyticsType.GA);
		// flag decides whether the active or the inactive coin button is shown; it starts as
		// whether the balance covers the price.
		bool flag = Singleton<UserData>.instance.getCoins() >= price;
		if(Singleton<BooksManager>.instance.inAppList.Count > 0)
		{
			buyToBucks.gameObject.SetActive(false);
			Vector3 localPosition = buyToCoins.transform.localPosition;
			localPosition.x = 0f;
			buyToCoins.transform.localPosition = localPosition;
			// When inAppList has entries, the active coin button is always shown, because
			// buyBookToCoins sends users without enough coins to the coin shop.
			flag = true;
			CoreText coreText = CoreText.sharedObject();
			// The coin button goes right at x = 3 and the reading button left at x = -3, sharing
			// the coin button's y and z.
			localPosition.x = 3f;
			buyToCoins.transform.localPosition = localPosition;
			localPosition.x = -3f;
			oneTimeRead.transform.localPosition = localPosition;
			if(bookItem.isWeeklyOpen)
			{
				if(daysCounter != null)
				{
					CustomFunctions.SetActiveRecursively(daysCounter, true);
					// The remaining days come from ABTestPushParser and also pick the locale key
					// for the matching word form of "days".
					int timeToEndWeeklyOpen = Singleton<ABTestPushParser>.instance.GetOpenBooksAvailableDays();
					if(daysCounterText != null)
					{
						daysCounterText.gameObject.SetActive(true);
						daysCounterText.text = coreText.getCurrentLocale("main_alertbuybook_openbooks_title") + " " + timeToEndWeeklyOpen + " " + coreText.getCurrentLocale(CustomFunctions.GetDaysWithCase(timeToEndWeeklyOpen));
						daysCounterText.ForceUpdateMesh();
					}
				}
			}
			else if(daysCounter != null)
			{
				if(daysCounterText != null)
				{
					daysCounterText.gameObject.SetActive(false);
				}
				CustomFunctions.SetActiveRecursively(daysCounter, false);
			}
			// The label is chosen in this order: weekly-open paid book, then one-time read with
			// its coin price, then open chapters. If none applies, the reading button is hidden
			// and the coin button is centred again.
			if(bookItem.isWeeklyOpen && !bookItem.isFree)
			{
				oneTimeReadText_title.text = coreText.getCurrentLocale("main_buybook_openbooks");
				oneTimeReadText_title.ForceUpdateMesh();
				Vector3 localPosition2 = oneTimeReadText_title.gameObject.transform.localPosition;
				localPosition2.x = 0f;
				oneTimeReadText_title.gameObject.transform.localPosition = localPosition2;
				oneTimeRead_coin.gameObject.SetActive(false);
			}
			else if(Singleton<ABTestPushParser>.instance.IsOneTimeRead())
			{
				oneTimeReadText_title.text = coreText.getCurrentLocale("main_buybook_onetimeread");
				oneTimeReadText_title.ForceUpdateMesh();
				Vector3 localPosition3 = oneTimeReadText_title.gameObject.transform.localPosition;
				localPosition3.x = -0.78f;
				oneTimeReadText_title.gameObject.transform.localPosition = localPosition3;
				oneTimeReadText_coins.text = Singleton<ABTestPushParser>.instance.OneTimeReadCoins.ToString();
				oneTimeReadText_coins.ForceUpdateMesh();
				oneTimeRead_coin.gameObject.SetActive(true);
			}
			else if(Singleton<ABTestPushParser>.instance.IsOpenChapters())
			{
				oneTimeReadText_title.text = coreText.getCurrentLocale("main_buybook_openchapters");
				oneTimeReadText_title.ForceUpdateMesh();
				Vector3 localPosition4 = oneTimeReadText_title.gameObject.transform.localPosition;
				localPosition4.x = 0f;
				oneTimeReadText_title.gameObject.transform.localPosition = localPosition4;
				oneTimeRead_coin.gameObject.SetActive(false);
			}
			else
			{
				localPosition.x = 0f;
				buyToCoins.transform.localPosition = localPosition;
				oneTimeRead.gameObject.SetActive(false);
			}
		}
		CustomFunctions.SetActiveRecursively(buyToCoins.gameObject, flag);
		CustomFunctions.SetActiveRecursively(buyToCoinsInactive.gameObject, !flag);
	}

	protected void OnClose()
	{
		Singleton<iOSBinding>.instance.Log("UserCoins: " + Singleton<UserData>.instance.getCoins());
		// The main menu counter is refreshed only after a coin purchase, the one path in this
		// class that calls AddCoins.
		if(isBuyToCoins)
		{
			MainMenu.mainMenu.coins.currentCoins = Singleton<UserData>.instance.getCoins();
		}
		blockScreen(false);
	}

	protected void OneTimeRead()
	{
		// Weekly-open books and the open chapters mode read without payment: the alert closes,
		// onSuccess runs, and the event logged names which mode applied.
		if(Singleton<ABTestPushParser>.instance.IsOpenChapters() || bookItem.isWeeklyOpen)
		{
			Close(delegate
			{
				if(onSuccess != null)
				{
					onSuccess();
				}
				if(Singleton<ABTestPushParser>.instance.IsOpenChapters())
				{
					Singleton<Analytics>.instance.LogEvent("Books_Most_Read", "OPEN_CHAPTERS", bookItem.name, AnalyticsType.LOCALYTICS | AnalyticsType.GA);
				}
				else
				{
					Singleton<Analytics>.instance.LogEvent("Books_Most_Read", "OPEN_BOOKS", bookItem.name, AnalyticsType.LOCALYTICS | AnalyticsType.GA);
				}
			});
		}
		else if(Singleton<ABTestPushParser>.instance.IsOneTimeRead())
		{
			// One-time reading needs a balance of at least OneTimeReadCoins; after closing, it
			// sets the reading flag and records the book's sceneName on ABTestPushParser. If no
			// mode matches, the tap does nothing.
			if(Singleton<UserData>.instance.getCoins() >= Singleton<ABTestPushParser>.instance.OneTimeReadCoins)
			{
				Singleton<Analytics>.instance.LogEvent("Books_Most_Read", "ONETIME_READ", bookItem.name, AnalyticsType.LOCALYTICS | AnalyticsType.GA);
				Close(delegate
				{
					Singleton<ABTestPushParser>.instance.IsOneTimeReading = true;
					Singleton<ABTestPushParser>.instance.OneTimeReadingBook = bookItem.sceneName;
					if(onSuccess != null)
					{
						onSuccess();
					}
				});
			}
			else
			{
				// With too few coins the alert closes and, if inAppList has entries, the coin shop
				// opens.
				Close(delegate
				{
					if(Singleton<BooksManager>.instance.inAppList.Count > 0)
					{
						MainMenu.mainMenu.OnBuyCoinsTap(null, 1);
					}
				});
			}
		}
	}

	protected void buyBookToCoins()
	{
		// The balance is checked before closing; the unlock, the deduction and the analytics all
		// run in the close callback.
		if(Singleton<UserData>.instance.getCoins() >= price)
		{
			Close(delegate
			{
				Singleton<Analytics>.instance.LogEvent("Unlock", bookItem.sceneName, bookItem.coinsCost.ToString(), AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA | AnalyticsType.HISTORY);
				// The book is marked free and weekly-open is cleared before UpdateBook, so
				// BooksManager receives the changed book.
				bookItem.isFree = true;
				bookItem.isWeeklyOpen = false;
				Singleton<BooksManager>.instance.UpdateBook(bookItem, false, true);
				Singleton<UserData>.instance.AddCoins(-price);
				Singleton<Analytics>.instance.LogEvent("Coins", "Unlock", (-price).ToString(), AnalyticsType.HISTORY);
				isBuyToCoins = true;
				if(onSuccess != null)
				{
					onSuccess();
				}
				Singleton<Analytics>.instance.LogEvent("bookPurchased", AnalyticsType.AMAZON);
			});
		}
		else
		{
			Close(delegate
			{
				if(Singleton<BooksManager>.instance.inAppList.Count > 0)
				{
					MainMenu.mainMenu.OnBuyCoinsTap(null, 1);
				}
			});
		}
	}

	protected void buyBookToBucks()
	{
		// Purchase takes four callbacks. The first logs purchase analytics and then succeeds, the
		// second and third both fail, and the fourth succeeds without logging.
		Singleton<Billing>.instance.Purchase(bookItem.productId, delegate
		{
			Singleton<Analytics>.instance.LogPurchase("Buy Book", bookItem.usdCost, AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY);
			Singleton<Analytics>.instance.LogEvent("Buy.Book_For_$2", "success", bookItem.sceneName, AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA);
			OnBuySuccess();
		}, delegate
		{
			OnBuyFailed();
		}, delegate
		{
			OnBuyFailed();
		}, delegate
		{
			OnBuySuccess();
		});
	}

	private void OnBuySuccess()
	{
		blockScreen(false);
		// The first-purchase event is logged at most once: only when the first-launch key exists
		// and the first-purchase key is not yet set, which this block then sets and saves.
		if(Singleton<BookStorePrefs>.instance.HasKey("FirstLaunch_v.1.0.4") && !Singleton<BookStorePrefs>.instance.HasKey("BuyFirstBook_v.1.0.4"))
		{
			Singleton<BookStorePrefs>.instance.SetInt("BuyFirstBook_v.1.0.4", 1);
			Singleton<BookStorePrefs>.instance.Save();
			Singleton<Analytics>.instance.LogEvent("Buy.Book_First_Bought", "buy for $", bookItem.sceneName, AnalyticsType.FLURRY);
		}
		Close(delegate
		{
			if(onSuccess != null)
			{
				onSuccess();
			}
		});
	}

	private void OnBuyFailed()
	{
		blockScreen(false);
		Singleton<Analytics>.instance.LogEvent("Buy.Book_For_$2", "failed", bookItem.sceneName, AnalyticsType.FLURRY);
		// onFailed runs before Close; when it was set by the real-money button handler, it closes
		// the alert as well.
		if(onFailed != null)
		{
			onFailed();
		}
		Close();
	}
}
