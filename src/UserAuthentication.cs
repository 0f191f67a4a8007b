/*
 * Talks to the book server on behalf of one user: fetching the saved balance and unlocked books,
 * uploading the local ones, and claiming a registration bonus. Each public method only starts a
 * coroutine that posts a form with the user id and APP_NAME, waits for the reply and reports
 * through the optional success and failure callbacks. A network error, a reply that does not
 * decode to a JSON object, or an exception while processing it all end in the failure callback.
 * The data itself lives in UserData, whose coins and userBooks these coroutines read and rewrite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public delegate void UserAuthenticationCallback();

public class UserAuthentication : Singleton<UserAuthentication> {

	public string APP_NAME;

	/// <summary>
	/// Set to true as soon as a downloaded reply decodes, even when no merge follows. Nothing in
	/// this class sets it back.
	/// </summary>
	public static bool changed = false;

	public override void Init ()
	{
		base.Init (); // обязательно оставляем эту строчку - от нее зависит корректный вызов других классов

		// APP_NAME comes from a configured constant and is sent with every request, so Init must
		// have run before any call below.
		APP_NAME = Singleton<ConstantsManager>.instance.GetConstant ("UserAuthenticationAppName");
	}

	public void GetDataFromServer(int id,  UserAuthenticationCallback _onSuccess,  UserAuthenticationCallback _onFailed) {
		iOSBinding.instance.Log ("GetDataFromServer");
		StartCoroutine (getDataFromServer (id, _onSuccess, _onFailed));
	}

	public void SendDataToServer( UserAuthenticationCallback _onSuccess, UserAuthenticationCallback _onFailed)
	{
		StartCoroutine(sendDataToServer(_onSuccess, _onFailed));
	}


	public void GetBonus(UserAuthenticationCallback _onSuccess, UserAuthenticationCallback _onFailed)
	{
		StartCoroutine (getBonus(_onSuccess, _onFailed));
	}


	/// <summary>
	/// Merges the server record into local data rather than replacing it, so coins and unlocked
	/// books from either side are kept.
	/// </summary>
	IEnumerator getDataFromServer(int id,  UserAuthenticationCallback _onSuccess,  UserAuthenticationCallback _onFailed) 
	{
		var param = new WWWForm();


		iOSBinding.instance.Log("-----------------------");
		iOSBinding.instance.Log("userID: " + id);
		iOSBinding.instance.Log("app_name: " + APP_NAME);
		iOSBinding.instance.Log("-----------------------");
		param.AddField("userid", id);
		param.AddField("app_name", APP_NAME);

		var www = new WWW("http://books.example/wp-content/plugins/user_ext/json/info.php", param);

		yield return www;

		
		try {
			
			// check for errors
			if (www.error != null) {

				iOSBinding.instance.Log("Error sync: " + www.error);
				if (_onFailed != null)
				{
					_onFailed();
				}				
				yield break;	
			}

			var result = JSON.JsonDecode(www.text) as Hashtable;


			iOSBinding.instance.Log("\n\nRESULT:\n" + www.text + "\n\n");


			if(result == null)
			{
				if (_onFailed != null)
				{
					_onFailed();
				}
				yield break;
			}

			changed = true;

			// The merge only runs for a positive local user id. Otherwise the reply is ignored,
			// but the success callback still fires.
			if (UserData.instance.userID > 0)
			{
				// Both sums value the account as spendable coins plus the coin cost of each
				// unlocked book. The local sum uses getCoins and the free books, and the server
				// sum uses balance and the listed tales.
				int summCoinsLocal = 0;
				int summCoinsServer = 0;
				var localBooks = new ArrayList ();
				summCoinsLocal = UserData.instance.getCoins ();
				summCoinsServer = System.Convert.ToInt32 (result ["balance"]);


				for (int i = 0; i < UserData.instance.userBooks.Count; i++) {
					if (UserData.instance.userBooks [i].isFree) {
						localBooks.Add (UserData.instance.userBooks [i].productId);
					}
				}



				var serverBooks = new ArrayList ();

				if (result ["tales"] != null) {
					serverBooks = (ArrayList)result ["tales"];
				}


				// Server ids that match no entry in userBooks add nothing to the server sum.
				for (int i = 0; i < UserData.instance.userBooks.Count; i++) {
					for (int j = 0; j < localBooks.Count; j++) {
						if (localBooks[j].ToString() == UserData.instance.userBooks[i].productId) {
							summCoinsLocal += UserData.instance.userBooks [i].coinsCost;
						}
					}

					for (int j = 0; j < serverBooks.Count; j++) {

						if (serverBooks[j].ToString() == UserData.instance.userBooks[i].productId) {
							summCoinsServer += UserData.instance.userBooks[i].coinsCost;
						}
					}
				}

				// Turns localBooks into the union of both id lists without repeating an id.
				for (int i = 0; i < serverBooks.Count; i++)
				{
					bool found = false;
					for (int j = 0; j < localBooks.Count; j++) {
						if (localBooks [j].ToString () == serverBooks [i].ToString ()) {
							found = true;
						}
					}
					if (!found) {
						localBooks.Add (serverBooks [i]);
					}
				}


				// The larger sum wins, then the cost of each unlocked book is taken back out,
				// leaving only spendable coins. Example: getCoins 10 with local free book A
				// costing 5 gives 15; balance 20 with tale B costing 3 gives 23. The union A, B
				// then yields 23 - 5 - 3 = 15 coins, with both books marked free.
				int mergerCoins = summCoinsLocal > summCoinsServer ? summCoinsLocal : summCoinsServer;
				for (int k = 0; k < localBooks.Count; k++) {
					for (int i = 0; i < UserData.instance.userBooks.Count; i++) {
						if (UserData.instance.userBooks [i].productId.Equals (localBooks [k].ToString ())) {

							mergerCoins -= UserData.instance.userBooks [i].coinsCost;
							UserData.instance.userBooks [i].isFree = true;

							break;
						}
					}

				}

				// setCoins stores the value as earned coins, while getCoins subtracts spent coins
				// from that field.
				UserData.instance.setCoins (mergerCoins);


			}
			else
			{
				iOSBinding.instance.Log("User ID  is not positive: " + UserData.instance.userID);
			}


	
			if (_onSuccess != null)
			{
				_onSuccess();
			}


		}
		catch {
			
			iOSBinding.instance.Log("ERROR sync");
			if (_onFailed != null)
			{
				_onFailed();
			}	
			
		}
	}
		
	/// <summary>
	/// Refreshes userBooks from BooksManager, then uploads the spendable balance and the free
	/// product ids as a JSON array string. Success only needs a reply that decodes to an object;
	/// its contents are not read.
	/// </summary>
	IEnumerator sendDataToServer( UserAuthenticationCallback _onSuccess, UserAuthenticationCallback _onFailed)
	{
		UserData.instance.userBooks = BooksManager.instance.GetEnabledBooks (false);

		var tales = new ArrayList();
		for (int i = 0; i <  UserData.instance.userBooks.Count; i ++)
		{
			if (UserData.instance.userBooks[i].isFree)
			{
				tales.Add(UserData.instance.userBooks[i].productId.ToString());
			}
		}


		var param = new WWWForm();
		param.AddField("userid", UserData.instance.userID);
		param.AddField("balance", UserData.instance.getCoins());
		param.AddField("tales", JSON.JsonEncode(tales));
		param.AddField("app_name", APP_NAME);

		iOSBinding.instance.Log("----------------------------------");
		iOSBinding.instance.Log("userId: " + UserData.instance.userID);
		iOSBinding.instance.Log("balance: " + UserData.instance.getCoins());
		iOSBinding.instance.Log("tales: " + JSON.JsonEncode(tales));
		iOSBinding.instance.Log("app_name: " + APP_NAME);
		iOSBinding.instance.Log("----------------------------------");

		var www = new WWW("http://books.example/wp-content/plugins/user_ext/json/sync.php", param);

		yield return www;

		try{
			// check for errors
			if (www.error != null) {

				iOSBinding.instance.Log("Error: " + www.error);
				if (_onFailed != null)
				{
					_onFailed();
				}				
				yield break;	
			}

			var result = JSON.JsonDecode(www.text) as Hashtable;

			iOSBinding.instance.Log("server result: " + www.text);
		


			if(result == null)
			{
				if (_onFailed != null)
				{
					_onFailed();
				}
				yield break;
			}
			
			if (_onSuccess != null)
			{
				_onSuccess();
			}




		}
		catch (System.Exception ex) {
			iOSBinding.instance.Log("exeption: " + ex.Message);

		
			if (_onFailed != null)
			{
				_onFailed();
			}	
					
		}
	}

	/// <summary>
	/// Adds the server bonus through AddCoins, which clamps and saves, and keeps the same amount in
	/// userAuthCoins. AddCoins runs before the analytics call, so an exception there reports
	/// failure after the coins were already added.
	/// </summary>
	protected IEnumerator getBonus( UserAuthenticationCallback _onSuccess, UserAuthenticationCallback _onFailed)
	{

		
		var param = new WWWForm();
		param.AddField("userid", UserData.instance.userID);
		param.AddField("app_name", APP_NAME);
		var www = new WWW("http://books.example/wp-content/plugins/user_ext/json/get-promocode.php", param);
		
		yield return www;
		

		try{
			// check for errors
			if (www.error != null) {
				
				if (_onFailed != null)
				{
					_onFailed();
				}
				
				yield break;	
			}
			
			var result = JSON.JsonDecode(www.text) as Hashtable;
			
			if(result == null)
			{
				if (_onFailed != null)
				{
					_onFailed();
				}
				yield break;
			}
			
			
			
			UserData.instance.AddCoins(System.Convert.ToInt32(result["bonus"]));

			Analytics.instance.LogEvent ("Coins", "Registration", result ["bonus"].ToString (), AnalyticsType.HISTORY, false);

			UserData.instance.userAuthCoins = System.Convert.ToInt32(result["bonus"]);
			
			
			if (_onSuccess != null)
			{
				_onSuccess();
			}
			
		}
		catch 	{
			if (_onFailed != null)
			{
				_onFailed();
			}	
			
		}
	}


}
