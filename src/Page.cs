/*
 * Runs one book page: it lazily loads the left and right textures, owns the page's read and flip
 * audio, and may attach a Contents component to each side. InitPageFromDescr builds the texture
 * names, so it must run before either texture getter. Each texture comes from one of three
 * sources, picked by its from-resources flag and its file extension, and every unload path
 * releases it to the matching counterpart. Disabling the page schedules unloadAll one second
 * later.
 */
using System;
using System.Linq;
using UnityEngine;
using System.IO;

public class Page : MonoBehaviour
{
	private Texture2D leftTexture;
	private Texture2D rightTexture;
	public string textureName;
	public string leftTextureName;
	public string rightTextureName;
	public string readVoiceName;
	public CoreMusic music;
	public BookObject[] objects;
	public EventBase[] initEvents;
	public EventBase[] startEvents;
	
	[HideInInspector]
	public bool isScene = false;
	
	bool isRTextureFromResources = false;
	bool isLTextureFromResources = false;
	
	
	[HideInInspector]
	public Contents leftContents;
	
	[HideInInspector]
	public Contents rightContents;
	
	[HideInInspector]
	public TextHighlight textHighlight;
	
	public CoreAudio readVoice;
	
	public Book book;
	
	public bool IsRTextureFromResources { get { return isRTextureFromResources; } set { isRTextureFromResources = value; } }
	public bool IsLTextureFromResources { get { return isLTextureFromResources; } set { isLTextureFromResources = value; } }
	
	public bool isContents
	{
		get
		{
			return leftContents != null || rightContents != null;
		}
	}
	
	public bool isLeftContents
	{
		get
		{
			return leftContents != null;
		}
	}
	
	public bool isRightContents
	{
		get
		{
			return rightContents != null;
		}
	}
	
	/// <summary>
	/// Either side's Contents can make this true, and a missing side counts as false. isReadMode
	/// below combines the two sides the same way.
	/// </summary>
	public bool isBookContents
	{
		get
		{
			bool bookContents = false;
			if (leftContents != null)
				bookContents |= leftContents.isBookContents;
			if (rightContents != null)
				bookContents |= rightContents.isBookContents;
			return bookContents;
		}
	}
	
	public bool isTextHighlight
	{
		get
		{
			return textHighlight != null;	
		}
	}
	
	public bool isReadMode
	{
		get
		{
			bool rm = false;
			if (isLeftContents)
				rm |= leftContents.isReadMode;
			if (isRightContents)
				rm |= rightContents.isReadMode;
			return rm;
		}
	}
	private GameObject flip;
	private CoreAudio flipVoice;
	
	
	
	/// <summary>
	/// Audio is created and loaded only on the first call, so later calls ignore path and replay
	/// the first clip. A call while it is playing does nothing.
	/// </summary>
	public void playFlipVoice(string path)
	{
		if (flipVoice == null)
		{
			flipVoice = new CoreAudio();
			
			flip = new GameObject("flip");
			flip.transform.parent = transform;
			flipVoice.Load(path, flip, false);
		}
		
		if (!flipVoice.isPlaying)
			flipVoice.Play();
	}
	
	
	public Texture2D getLeftTexture()
	{
		// A still-cached texture cancels any pending unloadResources, so a page that is shown
		// again keeps its textures.
		if (leftTexture != null)
			CancelInvoke("unloadResources");
		
		if (leftTexture == null)
		{
			if (isLTextureFromResources)
			{
				string ext = Path.GetExtension(leftTextureName);
				
				// The match is case-sensitive. "p1.png" gives ".png" and goes through LoadPNG at a
				// fixed 768 by 1152 in RGBA32, while "p1.PNG" falls through to LoadResouce.
				if (ext.Trim().Contains("png"))
				{
					leftTexture = CustomFunctions.LoadPNG(leftTextureName, TextureFormat.RGBA32, 768, 1152);				
				}
				else
				{
					leftTexture = Singleton<AssetBundleManager2>.instance.LoadResouce(leftTextureName) as Texture2D;
				}
			}
			else
			{
				// Without the from-resources flag, the texture is taken from the asset bundle
				// manager and later released with unloadAsset.
				leftTexture = Singleton<AssetBundleManager2>.instance.GetResource(leftTextureName) as Texture2D;
			}
		}
		
		return leftTexture;
	}
	
	public Texture2D getRightTexture()
	{
		if (rightTexture != null)
			CancelInvoke("unloadResources");
		
		if (rightTexture == null)
		{
			if (isRTextureFromResources)
			{
				string ext = Path.GetExtension(rightTextureName);
				
				if (ext.Trim().Contains("png"))
				{
					rightTexture = CustomFunctions.LoadPNG(rightTextureName, TextureFormat.RGBA32, 768, 1152);				
				}
				else
				{
					rightTexture = Singleton<AssetBundleManager2>.instance.LoadResouce(rightTextureName) as Texture2D;
				}
			}
			else
			{
				rightTexture = Singleton<AssetBundleManager2>.instance.GetResource(rightTextureName) as Texture2D;
			}
		}
		
		return rightTexture;
	}
	
	public void unloadLeftTextures()
	{
		if (leftTexture != null)
		{
			if (isLTextureFromResources)
			{
				string ext = Path.GetExtension(leftTextureName);
				
				// PNG textures are not passed to UnloadResourceAsset here; they are destroyed.
				if (!ext.Trim().Contains("png"))
					Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(leftTexture);
				else
					Destroy(leftTexture);
			}
			else
			{
				Singleton<AssetBundleManager2>.instance.unloadAsset(leftTexture);
			}
		}
		
		// Cleared in every case, so the next getLeftTexture call loads the texture again.
		leftTexture = null;
	}
	
	public void unloadRightTextures()
	{
		if (rightTexture != null)
		{
			if (isRTextureFromResources)
			{
				string ext = Path.GetExtension(rightTextureName);
				
				if (!ext.Trim().Contains("png"))
					Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(rightTexture);
				else
					Destroy(rightTexture);
			}
			else
			{
				Singleton<AssetBundleManager2>.instance.unloadAsset(rightTexture);
			}
			
		}
		
		rightTexture = null;
	}

	private void unloadResources()
	{
		// While the current page is a scene or the book is flipping, this reschedules itself every
		// second and unloads nothing.
		if (book.pages[book.currentPage].isScene || book.is_flipping)
		{
			Invoke("unloadResources", 1);
			return;
		}
		
		if (leftTexture != null)
		{
			if (isLTextureFromResources)
			{
				string ext = Path.GetExtension(leftTextureName);
				
				// Unlike unloadLeftTextures and unloadAll, this method drops a PNG reference at
				// the end without destroying the texture.
				if (!ext.Trim().Contains("png"))
					Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(leftTexture);
			}
			else
			{
				Singleton<AssetBundleManager2>.instance.unloadAsset(leftTexture);
			}
		}
		
		if (rightTexture != null)
		{
			if (isRTextureFromResources)
			{
				string ext = Path.GetExtension(rightTextureName);
				
				if (!ext.Trim().Contains("png"))
					Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(rightTexture);
			}
			else
			{
				Singleton<AssetBundleManager2>.instance.unloadAsset(rightTexture);
			}
			
		}
		
		leftTexture = null;
		rightTexture= null;
	}
	
	private void onLinkPress( string textureName)
	{
		Singleton<AdPagesManager>.instance.onLinkPress( textureName );
	}
	
	/// <summary>
	/// When adv is set, the texture name is used as given and marked as coming from resources.
	/// Otherwise it gets the current book folder as a prefix and loads from bundles.
	/// </summary>
	private void AddContents(ContentsDescr contentsDescr, string resourcesPath, bool isLeft, bool adv = false)
	{
		Contents contents = gameObject.AddComponent<Contents>();
		
		if (adv) {
			contents.textureName = contentsDescr.texture;
			contents.IsTexturesFromResources = true;
		} else {
			contents.textureName = Singleton<BooksManager>.instance.currentBook + "/" + contentsDescr.texture;
			contents.IsTexturesFromResources = false;
		}
		
		// The handler is attached before Init, so links from this Contents reach AdPagesManager
		// through onLinkPress.
		contents.onLinkPress += onLinkPress;
		
		contents.height = contentsDescr.height;
		contents.width = contentsDescr.width;
		contents.Init(contentsDescr, this, false);

		if (isLeft)
			leftContents = contents;
		else
			rightContents = contents;
	}
	
	/// <summary>
	/// Texture names gain the current book as a prefix unless that side's adv flag is set: with
	/// currentBook "book1" and leftTexture "p1.jpg", the name becomes "book1/p1.jpg". readVoice is
	/// replaced on each call.
	/// </summary>
	public void InitPageFromDescr(PageDescr pageDescr, Book _book, bool ladv = false, bool radv = false)
	{
		book = _book;
		readVoice = new CoreAudio();
		
		if (pageDescr.scene)
		{
			isScene = true;
			leftTextureName = Singleton<BooksManager>.instance.currentBook + "/" +  pageDescr.leftTexture;
			rightTextureName = Singleton<BooksManager>.instance.currentBook + "/" + pageDescr.rightTexture;
		
			// Scene pages stop here, so they get no music, read voice name or contents.
			return;
		}
		
		if (!ladv) {
			leftTextureName = Singleton<BooksManager>.instance.currentBook + "/" +  pageDescr.leftTexture;
		} else {
			leftTextureName = pageDescr.leftTexture;
			Debug.Log("********** " + pageDescr.leftTexture);
		}
		
		if (!radv) {
			rightTextureName = Singleton<BooksManager>.instance.currentBook + "/" + pageDescr.rightTexture;
		} else {
			rightTextureName = pageDescr.rightTexture;
			Debug.Log("********** " +pageDescr.rightTexture);
		}
		objects = null;
		
		// An empty readVoice keeps whatever readVoiceName was already set.
		if (pageDescr.readVoice.Length > 0)
			readVoiceName = pageDescr.readVoice;
		
		music = book.defaultMusic;
		
		if (pageDescr.withTextHighlight)
		{
		}
		else
		{
			// Contents are attached only when withTextHighlight is false, and only for the sides
			// whose flags are set.
			if (pageDescr.withLeftContents)
			AddContents(pageDescr.leftContents, pageDescr.resourcesPath, true, ladv);
			if (pageDescr.withRightContents)
			AddContents(pageDescr.rightContents, pageDescr.resourcesPath, false, radv);
		}
	}
	
	void OnDisable()
	{
		// Unloading waits one second after the page is disabled.
		Invoke("unloadAll", 1);
	}
	
	public void unloadAll()
	{
		if (readVoice != null)
		if ( readVoice.IsAudioLoaded )
		{
			readVoice.Stop();
			readVoice.Unload(false);
		}
		// Both audio references are cleared even when nothing was loaded, so playFlipVoice builds
		// and loads a fresh CoreAudio next time.
		readVoice = null;
		
		if (flipVoice != null)
		if ( flipVoice.IsAudioLoaded )
		{
			flipVoice.Stop();
			flipVoice.Unload(false);
		}
		flipVoice = null;
		
		if (leftTexture != null)
		{
			// PNG textures are destroyed, other resource textures go through UnloadResourceAsset,
			// and bundle textures go through unloadAsset, matching how the getters loaded them.
			if (isLTextureFromResources && Path.GetExtension(leftTextureName).Trim().Contains("png"))
				Destroy(leftTexture);
			else if (isLTextureFromResources)
					Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(leftTexture);
			else
				Singleton<AssetBundleManager2>.instance.unloadAsset(leftTexture);
		}
		
		if (rightTexture != null)
		{
			if (isRTextureFromResources && Path.GetExtension(rightTextureName).Trim().Contains("png"))
				Destroy(rightTexture);
			else if (isRTextureFromResources)
					Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(rightTexture);
			else
				Singleton<AssetBundleManager2>.instance.unloadAsset(rightTexture);
		}
		leftTexture = null;
		rightTexture= null;
	}
	
	public void unloadAllResources ()
	{
		unloadAll();
	}
	
	
}
