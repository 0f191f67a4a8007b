/*
 * Builds a book's clickable icon from Resources textures, with a hover overlay and a lock overlay
 * as its children. The icon and hover textures come from the current language folder, while the
 * lock texture path has no language prefix. Reload destroys and recreates all three.
 * moveItemToNewPosition switches the icon to its second position and records that switch, so later
 * rebuilds also use it.
 */
using System;
using UnityEngine;

[Serializable]
public class BookIcon
{
	public string IconPath;
	public string IconHoverPath;
	public string BuyIconPath;
	public string LockIconPath;
	public Vector3 mainPosition;
	public Vector3 secondPosition;
	/// <summary>
	/// Set by moveItemToNewPosition and read in getIcon, so a rebuilt icon keeps the second
	/// position.
	/// </summary>
	private bool isSecondPos;
	
	public GKObject bookIcon = null;
	public GKObject hover;
	public GKObject lockIcon;
	
	protected Texture2D texture;
	protected Texture2D texture_hover;
	protected Texture2D texture_lock;
	
	protected void getIcon(BookItem item)
	{
		LanguagesManager langsManager = LanguagesManager.sharedObject();
		texture = Resources.Load(langsManager.currentLanguage + "/" + IconPath) as Texture2D;
		
		if (texture != null)
		{
			bookIcon = GameKitChild.CreateMobileDicedObject(item.booksContainer.transform, item.sceneName, texture, GameKit.Anchor.CenterCenter, 350, 516);            
			if (isSecondPos)
			{
				// Both positions are read from item.Icon, not from this instance's fields.
				bookIcon.transform.localPosition = item.Icon.secondPosition;		
			}
			else
			{
				bookIcon.transform.localPosition = item.Icon.mainPosition;		
			}
			// Scales the 350x516 sprite to 0.625 of its size on x and y.
			bookIcon.transform.localScale = new Vector3(0.625f, 0.625f, 1.0f);
			bookIcon.gameObject.layer = LayerMask.NameToLayer("Default");
			BoxCollider collider = bookIcon.gameObject.AddComponent<BoxCollider>();
			collider.enabled = true;
			bookIcon.gameObject.SetActive(true);		
		}
	}
	
	public void moveItemToNewPosition(float time)
	{
		isSecondPos = true;
		// The flag is set even when no icon exists yet, so the next Reload places the icon at the
		// second position.
		if (bookIcon == null) return;
		if (time > 0)
		{
			// A tween moves only x and y; a time of 0 or less sets the full position at once, z
			// included.
			Tween.MoveTo(new object[]{bookIcon, "x", secondPosition.x, "y", secondPosition.y, "time", time});
		}
		else
		{
			bookIcon.transform.localPosition = secondPosition;
		}
	}
	
	protected void getIconHover()
	{
		LanguagesManager langsManager = LanguagesManager.sharedObject();
		texture_hover = Resources.Load(langsManager.currentLanguage + "/" + IconHoverPath) as Texture2D;
		
		if (texture_hover != null && bookIcon != null)
		{
			hover = GameKitChild.CreateMobileDicedObject(bookIcon.transform, "hover", texture_hover, GameKit.Anchor.CenterCenter, 350, 516);
			hover.transform.localPosition = new Vector3(0, 0, -0.05f);
			hover.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
			hover.gameObject.layer = LayerMask.NameToLayer("Default");
			// The hover overlay is created inactive.
			CustomFunctions.SetActiveRecursively(hover.gameObject, false);
		}
	}
	
	protected void getIconLock()
	{
		texture_lock = Resources.Load(LockIconPath) as Texture2D;
		
		if (texture_lock != null && bookIcon != null)
		{
			lockIcon = GameKitChild.CreateMobileDicedObject(bookIcon.transform, "lock", texture_lock, GameKit.Anchor.CenterCenter, 1, 1, new float[]{1.0f}, new float[]{1.0f});
			lockIcon.transform.localPosition = new Vector3(0.79f, 1.53f, -0.1f);
			lockIcon.transform.localScale = new Vector3(2.0f,2.0f,1.0f);
			lockIcon.gameObject.layer = LayerMask.NameToLayer("Default");
			lockIcon.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Destroying the icon also destroys its hover and lock children, so all three are rebuilt in
	/// this order: the overlays need bookIcon and are skipped without it.
	/// </summary>
	public void Reload(BookItem item)
	{
		if (bookIcon != null)
		{
			GameObject.DestroyImmediate(bookIcon.gameObject);
		}
		
		if (texture != null)
		{
			// Loaded textures are unloaded before the rebuild loads them again.
			Resources.UnloadAsset(texture);
		}
		if (texture_hover != null)
		{
			Resources.UnloadAsset(texture_hover);
		}
		
		getIcon(item);
		getIconHover();
		getIconLock();
	}
}
