/*
 * Shows a localized loading screen, then loads the requested scene additively. Start shows only
 * the text whose localeName equals the current language, animates that locale's dots and fades
 * loaderPixel out over two seconds. One second later loadScene reads the target scene and
 * environment from preferences and loads them with activation held back. It then fades loaderPixel
 * back in and activates the scene, and CleanUp removes the loader half a second after that.
 */
using UnityEngine;
using System.Collections;
#pragma warning disable 1591

/// <summary>
/// Serializable so each locale's text and dots can be set per element in the Inspector; dots starts
/// with three empty slots.
/// </summary>
[System.Serializable]
public class LoaderLocale {
	public GKObject loaderText;
	public string localeName;
	public GKObject[] dots = new GKObject[3];
}

public class EuroSceneLoader : MonoBehaviour {
	
	public LoaderLocale[] loaderText;
	public GKObject loaderPixel;
	
	/// <summary>
	/// Holds the most recently started instance.
	/// </summary>
	public static EuroSceneLoader Loader;
	public GameObject[] objects;
	
	public Camera mainCamera;
	
	GKObject[] dots;
	
	string assetName;
	
	void Start () {
		Singleton<BookStorePrefs>.instance.SetInt("notFromScene",0);
		Singleton<BookStorePrefs>.instance.Save();
		Loader = this;
		LanguagesManager languages = LanguagesManager.sharedObject();
		// Only a matching locale supplies the dots; if several match, the last one wins.
		foreach(var locale in loaderText){
			if (languages.currentLanguage == locale.localeName){
				CustomFunctions.SetActiveRecursively( locale.loaderText.gameObject, true );
				dots = locale.dots;
			}
 			else{
				CustomFunctions.SetActiveRecursively( locale.loaderText.gameObject, false );
			}
		}

        
		loaderPixel.opacity = 1;
		loaderPixel.gameObject.SetActive(true);
		Tween.OpacityTo(loaderPixel, "to", 0, "time", 2, "oncomplete", new TweenCallback(delegate()
		{
			loaderPixel.gameObject.SetActive(false);
			Invoke("loadScene2", 1);
		}));
		
		StartCoroutine( CountDots( dots, 0.5f ));
	}
	
	void loadScene2(){
		
		loaderPixel.gameObject.SetActive(true);
		StartCoroutine( "loadScene" );
	}
	
	IEnumerator loadScene () {
		
		string sceneName = "MainMenu";
        string environmentName = "MainMenu";
		
		Singleton<BookStorePrefs>.instance.SetInt("Launch", 3);
		Singleton<BookStorePrefs>.instance.Save();
		
		if(Singleton<BookStorePrefs>.instance.HasKey("SceneToLoad"))
		{
			sceneName = Singleton<BookStorePrefs>.instance.GetString("SceneToLoad");            
		}

        Singleton<BooksManager>.instance.currentBook = sceneName;

        if(Singleton<BookStorePrefs>.instance.HasKey("Environment"))
        {
            // Bundles are extracted only when an Environment key exists and is either 1 or paired
            // with SceneToLoad "scroll". The extraction is awaited before anything loads.
            if (Singleton<BookStorePrefs>.instance.GetInt("Environment") == 1 || Singleton<BookStorePrefs>.instance.GetString("SceneToLoad") == "scroll")
            {
                yield return StartCoroutine(Singleton<DownloadBinding>.instance.ExtractBundlesFromStreamingAssets(sceneName));
            }
        }

        //Load Environment
        if (Singleton<BookStorePrefs>.instance.HasKey("EnvironmentToLoad"))
        {
            environmentName = Singleton<BookStorePrefs>.instance.GetString("EnvironmentToLoad");            
        }
        if(Singleton<BookStorePrefs>.instance.HasKey("Environment") && Singleton<BookStorePrefs>.instance.GetInt("Environment") == 1)
        {
            AsyncOperation envAsync = Application.LoadLevelAdditiveAsync(environmentName);
            yield return envAsync;
        }

        // Environment is reset to 0 after use, so the environment load happens at most once per
        // request.
        Singleton<BookStorePrefs>.instance.SetInt("Environment", 0);
        Singleton<BookStorePrefs>.instance.Save();
        AsyncOperation async1 = Application.LoadLevelAdditiveAsync(sceneName);
        // While activation is held back, Unity stops the load at progress 0.9, which is why the
        // loop waits for 0.9 and not 1.
        async1.allowSceneActivation = false;        
		while (async1.progress < 0.9f)
        {
			yield return null;
		}
        
        yield return new WaitForEndOfFrame();
		
		// The scene activates only once loaderPixel is fully opaque again, so the switch is hidden
		// behind it.
		Tween.OpacityTo( loaderPixel, "to", 1, "time", 2, "oncomplete", new TweenCallback(delegate(){
			async1.allowSceneActivation = true;
			Invoke( "CleanUp", 0.5f );
		}));
	}
	
	/// <summary>
	/// Passing true to DestroyImmediate also allows assets to be destroyed. The camera's depth is
	/// lowered before the camera is destroyed.
	/// </summary>
	void CleanUp(){
		foreach( var obj in objects){
			DestroyImmediate(obj, true);
		}
		DestroyImmediate(loaderPixel, true);
		DestroyImmediate(this.gameObject, true);
		mainCamera.depth = -2;
		DestroyImmediate(this.mainCamera, true);
		Resources.UnloadUnusedAssets ();
	}

    /// <summary>
    /// Runs on every level load, additive ones included, and clears the static MainMenu.mainMenu
    /// reference.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        MainMenu.mainMenu = null;
    }
	

	
	/// <summary>
	/// Lights dots 0 through count and hides the rest, then advances count and wraps it. With three
	/// dots at 0.5 s this shows one, two, three, then one again: a 1.5 s cycle that runs until the
	/// object is destroyed.
	/// </summary>
	IEnumerator CountDots( GKObject[] dots, float interval ){
		
		int length = dots.Length;
		int count = 0;
		while( true ){
			
			for( int i = 0; i < length; i++){
				if( i > count ){
					dots[i].gameObject.SetActive(false);
				}
				else{
					dots[i].gameObject.SetActive(true);
				}
			}
			count++;
			if( count >= length )
				count = 0;
			
			yield return new WaitForSeconds( interval );
		}
	} 
}
