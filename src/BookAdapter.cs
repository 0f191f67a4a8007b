/*
 * Skins a book model for the current language. Awake reads the title and cover image paths from
 * the books manager, loads the title texture from a language-prefixed path and builds a title
 * object from it. Start then calls UpdateBook, which loads both cover images the same way onto the
 * two cover materials. UpdateBook can be called again after the language changes, but it does not
 * rebuild the title.
 */
using UnityEngine;

public class BookAdapter : MonoBehaviour {

	public GameObject titleContainer;

	public Material CoverFace;
	public Material CoverLeftSide;

	public GKText Title;
	GKObject title;

	Texture2D titleTexture;

	[HideInInspector]
	public string sceneName;

	[HideInInspector]
	public string coverFaceImagePath;

	[HideInInspector]
	public string coverLeftSideImagePath;

	void Awake( ) {
		string current_language = LanguagesManager.sharedObject().currentLanguage;
		// These fields must be filled here, in Awake, because UpdateBook reads coverFaceImagePath
		// and coverLeftSideImagePath when Start calls it.
		sceneName = Singleton<BooksManager>.instance.standAloneBook;
		coverFaceImagePath = Singleton<BooksManager>.instance.coverFaceImagePath;
		coverLeftSideImagePath = Singleton<BooksManager>.instance.coverLeftSideImagePath;

		// If this load returns nothing or something other than a Texture2D, titleTexture is null
		// and the width and height read on the next line throw.
		titleTexture = Singleton<AssetBundleManager2>.instance.LoadResouce(CustomFunctions.CombinePath(current_language, Singleton<BooksManager>.instance.titleImagePath)) as Texture2D;

		// The object is parented to titleContainer, named from the scene name plus "title", and
		// sized to the texture's own pixel width and height.
		title = GameKitChild.CreateMobileDicedObject(titleContainer.transform, sceneName + "title", titleTexture, GameKit.Anchor.CenterCenter, titleTexture.width, titleTexture.height);
		title.transform.rotation = titleContainer.transform.rotation;
	}

	public void UpdateBook () {
		string current_language = LanguagesManager.sharedObject().currentLanguage;
		// Calling SetTexture on these Material instances changes every renderer that shares them,
		// not just this book.
		CoverFace.SetTexture("_MainTex", Singleton<AssetBundleManager2>.instance.LoadResouce(CustomFunctions.CombinePath(current_language, coverFaceImagePath)) as Texture2D) ;
		CoverLeftSide.SetTexture("_MainTex", Singleton<AssetBundleManager2>.instance.LoadResouce(CustomFunctions.CombinePath(current_language, coverLeftSideImagePath)) as Texture2D);
	}

	void Start () {
		UpdateBook();
	}
	
}
