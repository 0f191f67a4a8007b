/*
 * One row in the VK invite list, linking a VKFriend to a name label, an avatar texture and either
 * a selection toggle or a sprite showing that the friend was already invited. Changes to the
 * toggle are written back to isSelectedForInvite on the friend, and the avatar is replaced when
 * the friend reports that its image has downloaded.
 */
using UnityEngine;
using VK;

public class AlertVkfriendItem : MonoBehaviour {
	
	public UnityEngine.Texture2D defaultTexture;
	public UILabel friendName;
	public UITexture image;
	public UIToggle isSelected;
	public UISprite status;
	
	private VKFriend friend;
	
	public VKFriend Friend
	{
		get
		{
			return friend;
		}
		set
		{
			this.friend = value;
		}
	}
	
	public void Init(VKFriend friend)
	{
		Friend = friend;
		friendName.text = Friend.FirstName +" "+ Friend.LastName;
		image.mainTexture = defaultTexture;
		if(Friend.alreadyInvited)
		{
			isSelected.gameObject.SetActive(false);
			status.gameObject.SetActive(true);
		}
		else
		{
			isSelected.gameObject.SetActive(true);
			status.gameObject.SetActive(false);
		}
		isSelected.onChange.Add(new EventDelegate(()=>{
			Friend.isSelectedForInvite = isSelected.value;
		}));
		// Handles an image that finishes downloading later, while Refresh covers an image that
		// already exists. Each call to Init adds one more toggle handler and one more download
		// handler.
		friend.onImageDownloaded += ()=>{
			if(Friend.image != null)
			{
				image.mainTexture = Friend.image;
			}
		};
	}
	
	public void Refresh()
	{
		if(Friend.alreadyInvited)
		{
			isSelected.gameObject.SetActive(false);
			status.gameObject.SetActive(true);
		}
		else
		{
			isSelected.gameObject.SetActive(true);
			status.gameObject.SetActive(false);
		}
		if(Friend.image!=null)
		{
			image.mainTexture = Friend.image;
		}
	}
	
	/// <summary>
	/// A friend who was already invited is forced to unselected, whatever val is.
	/// </summary>
	public void SetSelected(bool val)
	{
		if(!Friend.alreadyInvited)
		{
			isSelected.value = val;
			Friend.isSelectedForInvite = val;
		}
		else
		{
			isSelected.value = false;
			Friend.isSelectedForInvite = false;
		}
	}
}
