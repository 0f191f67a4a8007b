/*
 * Runs the startup splash. Start turns off multi-touch, caps the frame rate at 30 and picks the
 * tale title by language. It then waits for SaveEuroBundles to unpack a bundled zip into the
 * caches folder. With isLoader set, the logo fades in and a chain of tweens started at 3 seconds
 * ends in OnMovieFinish, which saves prefs and loads the EuroMenu scene. Without it, setOnInit
 * only fades the tale screen out.
 */
using UnityEngine;
using System.Collections;
using System.IO;


public class SingleBookLoader : MonoBehaviour {
	public GKObject logo;
	public GKObject logoTitle;
	public GKObject tale;
	public GKObject taleTitleRus;
	public GKObject taleTitleEng;
	public GKObject white;
	public static bool firstLoad = true;
	public bool isLoader = false;
	public AudioSource splahSound;
	GKObject taleTitle;
	// Use this for initialization
	IEnumerator Start () {
		Input.multiTouchEnabled = false;
		Application.targetFrameRate = 30;
		Singleton<iOSBinding>.instance.disableAllTouches();
		// Only the code "ru" picks the Russian title; every other language uses the English one.
		if (LanguagesManager.sharedObject().currentLanguage == "ru")
		{
			this.taleTitle = this.taleTitleRus;
		}
		else
		{
			this.taleTitle = this.taleTitleEng;
		}
		// The splash starts only after extraction has finished.
		yield return StartCoroutine(this.SaveEuroBundles());
		this.StartAndroid();
		yield return null;
	}
	
	/// <summary>
	/// The destination is caches/&lt;language&gt;/Cinderella and the source is
	/// streamingAssets/AssetBundlesZips/&lt;language&gt;/Amazon/Cinderella, each with ".zip"
	/// appended for the archive. If the destination folder exists, all of this is skipped, so each
	/// language is unpacked once.
	/// </summary>
	public IEnumerator SaveEuroBundles(){
		string tale = "Cinderella";
		string destFileName = CustomFunctions.CombinePath(new string[]
		{
			Singleton<iOSBinding>.instance.GetCachesDirectory(),
			LanguagesManager.sharedObject().currentLanguage,
			tale
		});
		string sourceFileName = CustomFunctions.CombinePath(new string[]
		{
			Application.streamingAssetsPath,
			"AssetBundlesZips",
			LanguagesManager.sharedObject().currentLanguage,
			"Amazon",
			tale
		});
		string password = Singleton<ConstantsManager>.instance.GetConstant("zippassword");
		Singleton<iOSBinding>.instance.Log(destFileName + "\t" + sourceFileName);
		if (!DownloadBinding.IsDirectoryExists(CustomFunctions.CombinePath(new string[]
		{
			Singleton<iOSBinding>.instance.GetCachesDirectory(),
			LanguagesManager.sharedObject().currentLanguage
		})))
		{
			// The language folder is created first because the copy and write calls need the
			// parent directory to exist.
			Directory.CreateDirectory(CustomFunctions.CombinePath(new string[]
			{
				Singleton<iOSBinding>.instance.GetCachesDirectory(),
				LanguagesManager.sharedObject().currentLanguage
			}));
		}
		if (!Directory.Exists(destFileName))
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				WWW reader = new WWW(sourceFileName + ".zip");
				while (!reader.isDone)
				{
				}
				File.WriteAllBytes(destFileName + ".zip", reader.bytes);
			}
			else
			{
				File.Copy(sourceFileName + ".zip", destFileName + ".zip");
			}
			// The archive is unpacked into a folder named destFileName with the zippassword
			// constant. The zip is deleted afterwards, so that folder alone marks the work as
			// done.
			yield return StartCoroutine(Singleton<DownloadBinding>.instance.unzip_File(destFileName + ".zip", destFileName, password, null));
			File.Delete(destFileName + ".zip");
		}
	}

	void initPrefs(){
		Singleton<BookStorePrefs>.instance.SetInt("notFromScene", 1);
		Singleton<BookStorePrefs>.instance.Save();
	}
	
	public void Hide(){

		camera.clearFlags = CameraClearFlags.Nothing;
		Destroy (gameObject);
	}
	
	/// <summary>
	/// This sets notFromScene and Launch to 1, stops all tweens, starts loading EuroMenu
	/// asynchronously and initializes billing.
	/// </summary>
	public void OnMovieFinish(){
		initPrefs();
		Singleton<BookStorePrefs>.instance.SetInt("Launch", 1);
		Singleton<BookStorePrefs>.instance.Save();
		
		Tween.StopAll();
		Application.LoadLevelAsync("EuroMenu");
		Singleton<Billing>.instance.Init();
	}
	
	public void OnMovieStart(){
	}
	
	private void StartAndroid(){
		if(isLoader == true){
			
			logo.opacity = 0;
			tale.opacity = 0;
			logoTitle.opacity = 0;
			taleTitle.opacity = 0;
			setamayalogo();
			
			if(splahSound!=null)
			{
				splahSound.Play();
			}
			
			// Timeline: the logo fades in over 1 second from 0, and the tale sequence starts at 3
			// seconds.
			Invoke("settalelogo", 3f);
			
		}else{
			logo.opacity = 0;
			tale.opacity = 1;
			logoTitle.opacity = 0;
			taleTitle.opacity = 1;
			setOnInit();
		}
	}
	
	protected void setamayalogo(){

		CustomFunctions.SetActiveRecursively(logo.gameObject, true);
		
		Tween.Stop(logo);
		Tween.Stop(logoTitle);
		
		Tween.OpacityTo(new object[]{
			logo,
			"to", 1f,
			"time", 1f,
		});
		
		Tween.OpacityTo(new object[]{
			logoTitle,
			"to", 1f,
			"time", 1f,
		});
	}
	
	/// <summary>
	/// Timing from the start of the sequence: logo out by 1 second, tale in by 2, then a 1-second
	/// delay and a 1-second fade out, so OnMovieFinish runs near 4 seconds, about 7 seconds after
	/// the splash started. The parameters hide the fields of the same name.
	/// </summary>
	private void ShowTaleLogo(GKObject tale, GKObject taleTitle){
		taleTitle.gameObject.SetActive(true);
		Tween.Stop(logo);
		Tween.Stop(logoTitle);

		Tween.OpacityTo(new object[]{
			logo,
			"to", 0f,
			"time", 1f,
		});
		
		Tween.OpacityTo(new object[]{
			logoTitle,
			"to", 0f,
			"time", 1f,
			
			"oncomplete", new TweenCallback(()=>{
				CustomFunctions.SetActiveRecursively(tale.gameObject, true);
				Tween.Stop(tale);
				Tween.Stop(taleTitle);
		
				Tween.OpacityTo(new object[]{
					tale,
					"to", 1f,
					"time", 1f,
				});
				
				Tween.OpacityTo(new object[]{
					taleTitle,
					"to", 1f,
					"time", 1f,
					
					"oncomplete", new TweenCallback(()=>{
						Tween.Stop(logo);
						Tween.Stop(logoTitle);
						// The logo is deactivated only after the tale has fully appeared.
						CustomFunctions.SetActiveRecursively(logo.gameObject, false);
						
						Tween.Stop(tale);
						Tween.Stop(taleTitle);
				
						Tween.OpacityTo(new object[]{
							tale,
							"to", 0f,
							"time", 1f,
							"delay", 1f
						});
					
						Tween.OpacityTo(new object[]{
							taleTitle,
							"to", 0f,
							"time", 1f,
							"delay", 1f,

							"oncomplete", new TweenCallback(()=>{
								Tween.Stop(tale);
								Tween.Stop(taleTitle);
								
								CustomFunctions.SetActiveRecursively(tale.gameObject, false);
								
								OnMovieFinish();
							})
						});
					})
				});
			})
		});
	}
	
	protected void settalelogo(){
		this.ShowTaleLogo(tale, taleTitle);
	}
	
	/// <summary>
	/// The tale starts fully visible. After a 1-second delay, white, tale and title fade out over
	/// 0.5 seconds. This path never calls OnMovieFinish.
	/// </summary>
	protected void setOnInit(){
		
		CustomFunctions.SetActiveRecursively(tale.gameObject, true);
		
		Tween.Stop(white);
		Tween.Stop(tale);
		Tween.Stop(taleTitle);

		Tween.OpacityTo(new object[]{
			white,
			"to", 0f,
			"time", 0.5f,
			"delay", 1f
		});
		
		Tween.OpacityTo(new object[]{
			tale,
			"to", 0f,
			"time", 0.5f,
			"delay", 1f
		});
	
		Tween.OpacityTo(new object[]{
			taleTitle,
			"to", 0f,
			"time", 0.5f,
			"delay", 1f
		});
	}
}
