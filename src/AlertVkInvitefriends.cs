/*
 * Alert for inviting VK friends. After a VK login through VKFriendsManager, it opens and shows a
 * spinner while the friend list loads, then fills a grid with one item for each friend who does
 * not have the app. The items live in VKFriendsManager.friendsToInviteList, which is shared by the
 * list building, the select-all toggle and the invite request. The invite and select-all buttons
 * do nothing until ShowFriendsList has built the list.
 */
using UnityEngine;
using System.Collections;
using VK;

public class AlertVkInvitefriends : AlertBase
{
	public GameObject friendItemPrefab;
	
	public UISpriteAnimation activity;
	public UIScrollView scrollView;
	public UIScrollBar scrollBar;
	public UIGrid grid;
	public UILabel error;
	
	/// <summary>
	/// Stays false until ShowFriendsList finishes; InviteClick and SelectAllClick return early
	/// while it is false.
	/// </summary>
	private bool isButtonActive = false;
	/// <summary>
	/// Flips on each SelectAllClick and is applied to every item, so the first click selects all
	/// and the next clears them. Items for friends who were already invited stay unselected.
	/// </summary>
	private bool isAllSelected = false;
	
	
	private void Start()
	{
		VKApi.testMode = false;
		if(!VKontakte.IsInitialized)
			VKontakte.Init(()=>{});
	}
	
	public void InviteClick()
	{
		if(!isButtonActive)
			return;
		Singleton<VKFriendsManager>.instance.SendInviteToSelectedFriends();
	}
	
	public void SelectAllClick()
	{
		if(!isButtonActive)
			return;
		
		isAllSelected = !isAllSelected;
		Debug.Log("SelectAllClick to "+isAllSelected);
		foreach(AlertVkfriendItem item in Singleton<VKFriendsManager>.instance.friendsToInviteList)
		{
			item.SetSelected(isAllSelected);
		}
	}
	
	#region private methods
	
	/// <summary>
	/// Login gets null as its second callback, so the alert opens only after a successful login.
	/// The object is activated before StartCoroutine, which Unity needs for a coroutine to run.
	/// </summary>
	public void Show(bool withPixel)
	{
		Debug.Log("Alert Invite friends Show");
		Singleton<VKFriendsManager>.instance.Login(()=>{
				Debug.Log("Alert Invite friends VKFriendsManager.instance.Login success");
			gameObject.SetActive(true);
			StartCoroutine(OnLogin(withPixel));
		},null);
	}
	
	private void ShowActivity()
	{
		scrollView.gameObject.SetActive(false);
		scrollBar.gameObject.SetActive(false);
		error.gameObject.SetActive(false);
		
		activity.gameObject.SetActive(true);
		activity.Play();
	}
	
	private void StopActivity()
	{
		activity.Pause();
		activity.gameObject.SetActive(false);
	}
	
	private IEnumerator OnLogin(bool withPixel)
	{
		Open(withPixel);
		ShowActivity();
		
		// FillFriendsList reports through result. On success the list is shown; otherwise the
		// spinner stops and result.errorMessage is displayed.
		CoroutineResult result = new CoroutineResult();
		yield return StartCoroutine(Singleton<VKFriendsManager>.instance.FillFriendsList(result));
		if(result.isSuccess)
		{
			ShowFriendsList();
		}
		else
		{
			StopActivity();
			ShowErrorMessage(result.errorMessage);
		}
	}
	
	/// <summary>
	/// Destroys the items from an earlier fill and empties the shared list, then builds items only
	/// for friends whose hasAppInstalled is false. The scrollbar is set to 0 so the list starts at
	/// its beginning.
	/// </summary>
	private void ShowFriendsList()
	{
		foreach(AlertVkfriendItem item in Singleton<VKFriendsManager>.instance.friendsToInviteList)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		grid.repositionNow = true;
		grid.Reposition();
		Singleton<VKFriendsManager>.instance.friendsToInviteList.Clear();
		
		foreach(int userId in Singleton<VKFriendsManager>.instance.friendsDic.Keys)
		{
			VKFriend friend = Singleton<VKFriendsManager>.instance.friendsDic[userId];
			
			if(!friend.hasAppInstalled)
			{
				GameObject item = Instantiate(friendItemPrefab) as GameObject;
				AlertVkfriendItem script = item.GetComponent<AlertVkfriendItem>();
				grid.AddChild(item.transform);
				item.transform.localScale = Vector3.one;
				item.transform.localPosition = Vector3.zero;
				script.Init(friend);
				script.Refresh();
				Singleton<VKFriendsManager>.instance.friendsToInviteList.Add(script);
			}
		}
		
		StopActivity();
		
		scrollView.gameObject.SetActive(true);
		scrollBar.gameObject.SetActive(true);
		grid.Reposition();
		scrollBar.value = 0;
		
		isButtonActive = true;
	}
	
	private void ShowErrorMessage(string message)
	{
		error.gameObject.SetActive(true);
		error.text = message;
	}
	
	#endregion
}
