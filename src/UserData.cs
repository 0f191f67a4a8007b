/*
 * Keeps the user's id, coins earned, coins spent and the list of enabled books, persisting the
 * numbers in BookStorePrefs. Values load when the component is enabled and are written back when
 * it is disabled and after coin changes through AddCoins or setCoins. Each saveData call also
 * passes the earned count to iOSBinding.SyncCoins. The spendable balance is earned minus spent.
 * Server traffic goes through a lazily cached UserAuthentication, whose download merge rewrites
 * the coins and book flags held here.
 */
using UnityEngine;
using System.Collections.Generic;

public class UserData : Singleton<UserData>
{

	/// <summary>
	/// This bound is applied by AddCoins only; setCoins stores any value.
	/// </summary>
	public static int MAX_COINS_COUNT = 99999;
	private static UserData shared;

	[HideInInspector] 
	/// <summary>
	/// Используется для синхронизации данных с парсом и на других вью.
	/// </summary>
	public int userID;
	private int userCoins;
	private int spent_coins;

	[HideInInspector] 
	public int userAuthCoins;
	
	
	public override void Init()
	{
		base.Init(); // обязательно оставляем эту строчку - от нее зависит корректный вызов других классов

		
	}
	
	void OnEnable()
	{
	
		loadData();
	}
	
	void saveData()
	{
		Debug.Log ("UserData saveData");
		// Without the prefs instance nothing is stored, but the coin count is still passed to
		// SyncCoins.
		if (BookStorePrefs.instance != null) {

			BookStorePrefs.instance.SetInt ("userIntId", userID);
			BookStorePrefs.instance.SetInt ("userCoins", userCoins);
			BookStorePrefs.instance.SetInt ("spent_coins", spent_coins);
			BookStorePrefs.instance.Save ();
		}

		iOSBinding.instance.SyncCoins(userCoins);
	}
	
	void OnDisable()
	{
		CancelInvoke();
		saveData();
	}

			
	/// <summary>
	///  Загрузка данных из плиста
	/// </summary>
	public void loadData()
	{
		
		this.userBooks = BooksManager.instance.GetEnabledBooks(false);
		
		// The id is read without a HasKey check, unlike the two coin fields, which default to 0
		// when absent.
		this.userID = BookStorePrefs.instance.GetInt("userIntId");		
                	
		if (BookStorePrefs.instance.HasKey("userCoins"))
		{			
			this.userCoins = BookStorePrefs.instance.GetInt("userCoins");
		}
		else
		{
			this.userCoins = 0;
		}
		
		if (BookStorePrefs.instance.HasKey("spent_coins"))
		{			

			this.spent_coins= BookStorePrefs.instance.GetInt("spent_coins");
		}
		else
		{
			this.spent_coins = 0;
			
		}

	}

	
	/// <summary>
	/// Используется для списания монет и для синхронизации (когда у пользователя с сервера сумма монет больше, чем на телефоне уже).
	/// </summary>
	/// <param name="coinsCount">Coins count.</param>
	public void AddCoins(int coinsCount)
	{
		iOSBinding.instance.Log ("Prev coins: " + userCoins);
		iOSBinding.instance.Log ("Add coins: " + coinsCount);
		this.userCoins += coinsCount;
		iOSBinding.instance.Log ("Total coins: " + userCoins);
		// Clamps to 0..MAX_COINS_COUNT after adding: 99990 plus 20 stores 99999, and 5 minus 8
		// stores 0. Only earned coins are clamped, so getCoins is negative whenever spent coins
		// exceed them.
		if (this.userCoins < 0) {

			this.userCoins = 0;
		}

		if (this.userCoins > MAX_COINS_COUNT) {
			this.userCoins = MAX_COINS_COUNT;
		}
		
		// The sync coroutine is only started while the main menu exists.
		if (MainMenu.mainMenu != null) {
			InvokeSyncWithParse ();
		}
		
		saveData ();
	}


	/// <summary>
	///  Возвращается разница Монеты заработанные - монеты потраченные
	/// </summary>
	/// <returns>The coins.</returns>
	public int getCoins()
	{
	
		return this.userCoins - this.spent_coins;
	}
	
	public int getSpentCoins()
	{
		
		return this.spent_coins;
	}

	public void setCoins(int coins)
	{
		this.userCoins = coins;
		saveData();
	}

	public void increaseSpentCoins(int value)
	{
		
		// Only spent_coins is written here, and iOSBinding.SyncCoins is not called.
		this.spent_coins += value;
		
		
		BookStorePrefs.instance.SetInt("spent_coins", this.spent_coins);			
		BookStorePrefs.instance.Save();
	}

	public void resetSpentCoins()
	{
		// Changes memory only; the zero reaches storage at the next saveData.
		this.spent_coins = 0;
	}
	
	/// <summary>
	/// Необходимо для синхронизации с парсом
	/// Метод должен быть запущен только один раз при старте игры
	/// </summary>
	/// <returns>The user I.</returns>

	
	public int getUserID()
	{
		
		
		// -1 stays the result on iOS and on every platform other than Android, where no id is
		// read.
		string _userID = "-1";
		
		
		int _userIntID = -1;


		if (Application.platform == RuntimePlatform.IPhonePlayer) {


		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			AndroidJavaClass appsFlyerClass = new AndroidJavaClass("com.appsflyer.AppsFlyerUrlSchemeActivity");
			string sURL = appsFlyerClass.CallStatic<string>("GetUrlScheme");
			if (!string.IsNullOrEmpty(sURL))
			{
				string urlScheme = Singleton<ConstantsManager>.instance.GetConstant("urlScheme");
				if (sURL.Contains(urlScheme))
				{	
					// The id is everything after the last "id=", and a match at position 0 counts
					// as missing. For a URL ending in ?id=42, the text taken is 42.
					int index = sURL.LastIndexOf("id=");
					if(index > 0)
					{
						index += 3;
						_userID = sURL.Substring(index);
					}
					else
					{
						iOSBinding.instance.Log("Url is empty");
					}
				}
				else
				{
					iOSBinding.instance.Log("Url does't contain urlscheme");
				}
			}
			else
			{
				iOSBinding.instance.Log("Url is empty");
			}
		}


			
		
		
		if (!_userID.Equals("-1"))
		{
			// When the text is not a number, TryParse sets _userIntID to 0. In that case 0 is
			// returned and the stored id is kept, yet saveData still runs.
			if (int.TryParse(_userID, out _userIntID))
			{
				this.userID = _userIntID;

				iOSBinding.instance.Log("Register");
			}
			
			saveData();
		}
		
		
		
		return _userIntID;
	}
 
	public void userGetDataFromServer(int userID, UserAuthenticationCallback onSuccess = null, UserAuthenticationCallback onFailed = null)
	{

		// auth is a static cache filled on first use by any of these three wrappers.
		if (auth == null) {
			auth = UserAuthentication.instance;
		}
		iOSBinding.instance.Log("userGetDataFromServer");
		
		auth.GetDataFromServer(userID, onSuccess, onFailed);
	}
	
	public void userSendDataToServer(UserAuthenticationCallback onSuccess = null, UserAuthenticationCallback onFailed = null)
	{
		if (auth == null) {
			auth = UserAuthentication.instance;
		}
		auth.SendDataToServer(onSuccess, onFailed);
	}

	public void userGetBonus(UserAuthenticationCallback onSuccess = null, UserAuthenticationCallback onFailed = null)
	{
		if (auth == null) {
			auth = UserAuthentication.instance;
		}
		auth.GetBonus(onSuccess, onFailed);
	}

	#region getter/setter

	public static GameObject userAuth;
	public static UserAuthentication auth;

	#endregion

	public List<BookDescr> userBooks = new List<BookDescr>();

	/// <summary>
	/// Pushes userBooks into BooksManager and reads back the enabled list. onComplete runs
	/// synchronously, even when BooksManager is missing.
	/// </summary>
	public void Sync(System.Action onComplete = null)
	{
		if (BooksManager.instance != null) {
			BooksManager.instance.UpdateBooks (userBooks, true);
			userBooks = BooksManager.instance.GetEnabledBooks (false);
		}

		if (onComplete != null) {
			onComplete ();
		}

		iOSBinding.instance.Log ("Sync");
	}

	private void InvokeSyncWithParse()
	{		
		StartCoroutine (BooksManager.instance.SyncWithParse ());
	}
}
