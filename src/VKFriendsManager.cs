/*
 * Manages the VK user's friends and an invite bonus scheme stored as Parse "VKInvites" objects.
 * Login signs in, starts bonus processing and, after a fresh sign-in, fetches the user's name.
 * FillFriendsList fills friendsDic once and then marks friends who have the app, starts avatar
 * downloads and marks friends already invited; callers read the outcome from a shared
 * CoroutineResult. SendInviteToSelectedFriends writes one record for each newly selected friend
 * and messages them. The receiver and sender bonus coroutines later mark those records and leave
 * alert values in BookStorePrefs.
 */
using VK;
using Parse;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

/// <summary>
/// Carries the outcome out of coroutines that cannot return values; each stage resets isSuccess to
/// false at its start.
/// </summary>
public class CoroutineResult 
{
	public bool isSuccess = false;
	public string errorMessage = string.Empty;
}

/// <summary>
/// Wraps a VK.Friend with UI state: the avatar texture, invite and install flags, selection, and a
/// callback that DownloadImages fires when the avatar is available.
/// </summary>
public class VKFriend
{
	VK.Friend vkFriend;
	public Texture image;
	public bool alreadyInvited = false;
	public bool hasAppInstalled = false;
	public bool isSelectedForInvite = false;
	public Action onImageDownloaded;
	
	public VKFriend(VK.Friend friend)
	{
		vkFriend = friend;
	}
	
	/// <summary>
	/// Placeholder with id 0 and empty strings, built through the Hashtable constructor of
	/// VK.Friend.
	/// </summary>
	public VKFriend()
	{
		vkFriend = new VK.Friend(new Hashtable() { {"id", 0 }, {"first_name", string.Empty }, { "last_name", string.Empty}, { "online", false }, { "photo_100", string.Empty } });
	}
	
	public VKFriend(int id, string firstName, string lastName, string photoUrl, bool online)
	{
		vkFriend.id = id;
		vkFriend.firstName = firstName;
		vkFriend.lastName = lastName;
		vkFriend.photoUrl = photoUrl;
		vkFriend.online = online;
	}
	
	public int Id {
		get {
			return this.vkFriend.id;
		}
	}
	
	public string FirstName {
		get {
			return this.vkFriend.firstName;
		}
	}
	
	public string LastName {
		get {
			return this.vkFriend.lastName;
		}
	}
	
	public bool Online {
		get {
			return this.vkFriend.online;
		}
	}
	
	public string ImageUrl {
		get {
			return this.vkFriend.photoUrl;
		}
	}
}

public class VKFriendsManager : Singleton<VKFriendsManager>
{
	public Dictionary<int, VKFriend> friendsDic = new Dictionary<int, VKFriend>();
	
	public List<AlertVkfriendItem> friendsToInviteList = new List<AlertVkfriendItem>();
	
	LanguagesManager lmanager;
	
	/// <summary>
	/// Limits every VK and Parse query here to 500 rows.
	/// </summary>
	int friendsCountLimit = 500;
	
	string inviteText = "Hi there!";
	
	/// <summary>
	/// Every set is saved at once; the getter supplies the sender name for new invites.
	/// </summary>
	public string UserName
	{
		get { return BookStorePrefs.instance.GetString("vk-username", string.Empty); }
		set 
		{
			BookStorePrefs.instance.SetString("vk-username", value);
			BookStorePrefs.instance.Save();
		}
	}
	
	public override void Init()
	{
		base.Init();
		
		CoreText ct = CoreText.sharedObject();
		inviteText = ct.getCurrentLocale("vk_friend_invite_text");
		
		lmanager = LanguagesManager.sharedObject();

	}
	
	/// <summary>
	/// onComplete runs before bonus processing starts. The user name is fetched only after a fresh
	/// sign-in, and onFail may be null.
	/// </summary>
	public void Login(Action onComplete, Action onFail = null)
	{
		if (VKontakte.IsLoggedIn == false)
		{
			VKontakte.Login("friends,photos,wall,status,messages,groups", (bool success) =>
			                {
				if (success)
				{
					onComplete();
					FormInviteBonuses();
					StartCoroutine(SetUserName());
				}
				else if (onFail != null)
				{
					onFail();
				}
			});
		}
		else
		{
			onComplete();
			FormInviteBonuses();
		}
		
	}
	
	/// <summary>
	/// Requests the user info and waits a frame at a time for the callback. On an error, or when
	/// both first and last name are empty, it asks again.
	/// </summary>
	IEnumerator SetUserName()
	{
		string userName = string.Empty;
		bool isProcessing = false;
		while (string.IsNullOrEmpty(userName))
		{
			isProcessing = true;
			VKApi.GetUserInfo(VKontakte.UserId, (Friend user, Error error) =>
			                  {
								if (error == null)
								{
									userName = user.firstName;
									
									if(string.IsNullOrEmpty(userName))
									{
										userName = user.lastName;
									}
								}
								isProcessing = false;
							});
			while(isProcessing)
			{
				yield return null;
			}
		}
		
		UserName = userName;
	}
	
	/// <summary>
	/// Load friends of the user
	/// Load friends, already installed application
	/// </summary>
	public IEnumerator FillFriendsList(CoroutineResult result)
	{
		Debug.Log("FillFriendsList");
		
		result.isSuccess = false;
		bool isComplete = false;
		// Friends are fetched once per session. A non-empty friendsDic skips the fetch, but the
		// status steps still run again.
		if (this.friendsDic.Count > 0)
		{
			Debug.Log("FillFriendsList count > 0");
			result.isSuccess = true;
			isComplete = true;
		}
		else
		{
			Debug.Log("FillFriendsList count = 0");
			// Load all friends
			VKApi.GetFriends(0, this.friendsCountLimit, (Friend[] friends, Error error) =>
			                 {
				Debug.Log("VKApi.GetFriends success " + error);
				if (error != null)
				{
					Debug.Log(error.errorCode);
					Debug.Log(error.errorMessage);
					
					result.isSuccess = false;
					result.errorMessage = error.errorMessage;
				}
				else
				{
					foreach(VK.Friend friend in friends)
					{
						// Dictionary.Add throws if the same id arrives twice.
						friendsDic.Add(friend.id, new VKFriend(friend));
						
						Debug.Log("GetFriends " + friend.firstName + " " + friend.lastName);
					}
					result.isSuccess = true;
				}
				isComplete = true;
			});
		}
		
		while (!isComplete)
		{
			yield return null;
		}
		
		// Each stage reuses result, and a failed stage stops the chain with its error message left
		// in result.
		if (result.isSuccess) {
			yield return StartCoroutine (SetFriendsHasAppStatus(result));
		} else {
			yield break;	
		}
		
		if (result.isSuccess) {
			yield return StartCoroutine (SetFriendsInvitedStatus(result));
		} else {
			yield break;
		}
	}
	
	/// <summary>
	/// Load friends, already installed application
	/// </summary>
	public IEnumerator SetFriendsHasAppStatus(CoroutineResult result)
	{
		Debug.Log("SetFriendsHasAppStatus");
		
		result.isSuccess = false;
		bool isComplete = false;
		// Only friends already in friendsDic are marked; app users outside that set are ignored.
		VKApi.GetAppFriends(0, this.friendsCountLimit, (Friend[] friends, Error error) =>
		                    {
			Debug.Log("VKApi.GetAppFriends success " + error);
			if (error != null)
			{
				Debug.Log(error.errorCode);
				Debug.Log(error.errorMessage);
				
				result.isSuccess = false;
				result.errorMessage = error.errorMessage;
			}
			else
			{
				foreach(Friend friend in friends)
				{
					if(friendsDic.ContainsKey(friend.id))
					{
						friendsDic[friend.id].hasAppInstalled = true;
					}
				}
				result.isSuccess = true;
			}
			isComplete = true;
		});
		
		while (!isComplete)
		{
			yield return null;
		}
		// Avatar downloads start even when the request failed, and they are not awaited, so
		// FillFriendsList moves on while images load.
		StartCoroutine(DownloadImages());
	}
	
	public void FormInviteBonuses()
	{
		//we should stop bonuses  processing if it is english
		if (lmanager != null && lmanager.currentLanguage == "en")
			return;
		
		
		Debug.Log("FormInviteBonuses ");
		// The two bonus coroutines run side by side.
		StartCoroutine(FormReceiverAlertBonus());
		StartCoroutine(FormSenderAlertBonus());
	}
	
	
	/// <summary>
	/// Keeps overlapping calls, such as two logins, from processing the same invites twice; it is
	/// cleared when the coroutine reaches its end.
	/// </summary>
	bool isGetReceiverBonusIsRunning = false;
	IEnumerator FormReceiverAlertBonus()
	{
		Debug.Log("FormReceiverAlertBonus start");
		if(!isGetReceiverBonusIsRunning)
		{
			isGetReceiverBonusIsRunning = true;
		}
		else
		{
			yield break;
		}
		
		
		// vkinvitebonus records that this device already took a receiver bonus, so the grant
		// happens at most once. Every unclaimed invite to this user is marked claimed, but only
		// the largest VKBonus is credited, with that sender's name. Example: bonuses 300, 500 and
		// 500 give 500 from the first 500 sender, because a tie does not replace it.
		if(!BookStorePrefs.instance.HasKey("vkinvitebonus"))
		{
			ParseQuery<ParseObject> query = ParseObject.GetQuery("VKInvites")
				.WhereEqualTo("ReceiverID", VKontakte.UserId).WhereEqualTo("isReceiverReceivedBonus", false).Limit(this.friendsCountLimit);
			var queryTask = query.FindAsync();
			while (!queryTask.IsCompleted)
			{
				yield return null;
			}
			
			IEnumerable<ParseObject> invites = queryTask.Result;
			int maxBonus = 0;
			int bonus = 0;
			string senderName = string.Empty;
			foreach(ParseObject invite in invites)
			{
				invite["isReceiverReceivedBonus"] = true;
				bonus = invite.Get<int>("VKBonus");
				if(maxBonus < bonus)
				{
					maxBonus = bonus;
					senderName = invite.Get<string>("SenderName");
				}
			}
			var saveTask = invites.SaveAllAsync();
			
			while (!saveTask.IsCompleted)
			{
				yield return null;
			}
			// Alert values are stored only when some bonus was positive and the save neither
			// faulted nor was cancelled.
			if(maxBonus > 0 && saveTask.IsCompleted && !(saveTask.IsCanceled || saveTask.IsFaulted))
			{
				BookStorePrefs.instance.SetInt("ShowReceiverBonusAlert", 1);
				BookStorePrefs.instance.SetString("ReceiverBonusFriendName", senderName);
				BookStorePrefs.instance.SetInt("ReceiverBonusCoinsCount", maxBonus);
				BookStorePrefs.instance.SetInt("vkinvitebonus", 1);
				BookStorePrefs.instance.Save();
			}
		}
		isGetReceiverBonusIsRunning = false;
		Debug.Log("FormReceiverAlertBonus end");
	}
	
	/// <summary>
	/// Marks friends whose id appears as ReceiverID in the invites this user sent.
	/// </summary>
	IEnumerator SetFriendsInvitedStatus(CoroutineResult result)
	{
		result.isSuccess = false;
		
		ParseQuery<ParseObject> query = ParseObject.GetQuery("VKInvites")
			.WhereEqualTo("SenderID", VKontakte.UserId).Limit(this.friendsCountLimit);
		var queryTask = query.FindAsync();
		while (!queryTask.IsCompleted)
		{
			yield return null;
		}
		
		IEnumerable<ParseObject> invites = queryTask.Result;
		foreach(ParseObject invite in invites)
		{
			int friendId = invite.Get<int>("ReceiverID");
			if(friendsDic.ContainsKey(friendId))
			{
				friendsDic[friendId].alreadyInvited = true;
			}
		}
		
		result.isSuccess = true;
		
	}
	
	bool isGetSenderBonusIsRunning = false;
	/// <summary>
	/// Unlike the receiver side, every invite the receiver has claimed but the sender has not adds
	/// to the total. Example: two such invites worth 500 each add 1000 coins and 2 friends, and the
	/// name kept is the last one's.
	/// </summary>
	IEnumerator FormSenderAlertBonus()
	{
		Debug.Log("FormSenderAlertBonus start");
		if(isGetSenderBonusIsRunning)
		{
			yield break;
		}
		isGetSenderBonusIsRunning = true;
		
		ParseQuery<ParseObject> query = ParseObject.GetQuery("VKInvites")
			.WhereEqualTo("SenderID", VKontakte.UserId).Limit(this.friendsCountLimit);
		var queryTask = query.FindAsync();
		while (!queryTask.IsCompleted)
		{
			yield return null;
		}
		
		IEnumerable<ParseObject> invites = queryTask.Result;
		int receivesCount = 0;
		string friendName = string.Empty;
		int bonus = 0;
		foreach(ParseObject invite in invites)
		{
			bool isReceiverReceivedBonus = invite.Get<bool>("isReceiverReceivedBonus");
			bool isSenderReceivedBonus = invite.Get<bool>("isSenderReceivedBonus");
			if(isReceiverReceivedBonus && !isSenderReceivedBonus)
			{
				invite["isSenderReceivedBonus"] = true;
				friendName = invite.Get<string>("ReceiverName");
				bonus += invite.Get<int>("VKBonus");
				receivesCount++;
			}
		}
		// All fetched invites are saved, whether or not they were changed.
		var saveTask = invites.SaveAllAsync();
		
		while (!saveTask.IsCompleted)
		{
			yield return null;
		}
		
		if(receivesCount > 0 && saveTask.IsCompleted && !(saveTask.IsCanceled || saveTask.IsFaulted))
		{
			// Counts and coins are added to the stored values, so bonuses from alerts not yet
			// shown accumulate.
			BookStorePrefs.instance.SetString("SenderBonusFriendName", friendName);
			int receiversCount = BookStorePrefs.instance.GetInt ("SenderBonusFriendsCount", 0);
			BookStorePrefs.instance.SetInt("SenderBonusFriendsCount", receiversCount + receivesCount);
			int coinsCount = BookStorePrefs.instance.GetInt ("SenderBonusCoinsCount", 0);
			BookStorePrefs.instance.SetInt("SenderBonusCoinsCount", coinsCount + bonus);
			BookStorePrefs.instance.SetInt("ShowSenderBonusAlert", 1);
			BookStorePrefs.instance.Save();
			
		}
		
		isGetSenderBonusIsRunning = false;
		
		Debug.Log("FormSenderAlertBonus end");
	}
	
	/// <summary>
	/// Sends invites for selected friends.
	/// When invite sended we need to call this method for each selected friends to save info into Cloud
	/// </summary>
	public void SendInviteToSelectedFriends()
	{
		// Friends already invited are skipped, and each one is marked invited before its record is
		// built, so repeat calls create no duplicate records. Saves are started and not awaited.
		List<int> sendedInvitesFor = new List<int>();
		foreach(int key in friendsDic.Keys)
		{
			if(friendsDic[key].isSelectedForInvite && !friendsDic[key].alreadyInvited)
			{
				friendsDic[key].alreadyInvited = true;
				sendedInvitesFor.Add(key);
				ParseObject invite = new ParseObject("VKInvites");
				invite["SenderID"] = VKontakte.UserId;
				invite["SenderName"] = this.UserName;
				invite["ReceiverID"] = key;
				invite["ReceiverName"] = friendsDic[key].FirstName;
				invite["isSenderReceivedBonus"] = false;
				invite["isReceiverReceivedBonus"] = false;
				// The bonus amount comes from ParseConstants, with 500 as the default.
				invite["VKBonus"] = ParseConstants.instance.GetInt("VKBonus", 500);
				
				invite["User"] = HistoryManager.instance.User;
				
				invite.SaveAsync();
			}
		}
		
		foreach(AlertVkfriendItem friend in this.friendsToInviteList)
		{
			friend.Refresh();
		}
		
		
		// A single message carrying inviteText goes to all newly invited ids together.
		VKApi.SendMessageToFriend(sendedInvitesFor.ToArray(), inviteText);
	}
	
	/// <summary>
	/// Walks friendsDic one friend at a time and skips friends who have the app. A new avatar is
	/// copied into an ETC_RGB4 texture of the same size, the temporary texture is destroyed, and
	/// the callback fires. A friend who already has an image gets the callback without a download.
	/// On an error the image stays null and no callback fires.
	/// </summary>
	IEnumerator DownloadImages()
	{
		foreach(int key in friendsDic.Keys)
		{
			if(friendsDic[key].image == null && !friendsDic[key].hasAppInstalled)
			{
				WWW www = new WWW(friendsDic[key].ImageUrl);
				yield return www;
				yield return new WaitForEndOfFrame();
				
				if(!string.IsNullOrEmpty(www.error))
				{
					Debug.LogError("Image downloaded fail");
					Debug.Log(www.error);
					yield return null;
				}
				else
				{
					Texture2D downloadedTexture = www.texture;
					friendsDic[key].image = new Texture2D(downloadedTexture.width, downloadedTexture.height, TextureFormat.ETC_RGB4, false);
					UnityEngine.Object.Destroy(downloadedTexture);
					www.LoadImageIntoTexture(friendsDic[key].image as Texture2D);
					www.Dispose();
					www = null;
					
					if(friendsDic[key].onImageDownloaded != null)
					{
						friendsDic[key].onImageDownloaded();
					}
				}
			}
			else if(!friendsDic[key].hasAppInstalled && friendsDic[key].onImageDownloaded != null)
			{
				friendsDic[key].onImageDownloaded();
			}
			
		}
	}
}
