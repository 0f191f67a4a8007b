/*
 * Shows a localized loading screen and then loads the requested scene additively, behind a fade.
 * Start shows only the matching locale text and fades loaderPixel out; one second later loadScene
 * loads the optional environment and the target scene with activation held back. Once loaderPixel
 * is opaque again the scene activates, and CleanUp runs half a second later. The dot animation
 * uses the dots array assigned here, not a locale's dots.
 */
using UnityEngine;
using System.Collections;
#pragma warning disable 1591

public class RussianSceneLoader : MonoBehaviour
{

	public LoaderLocale[] loaderText;
    public GKObject loaderPixel;

    public static RussianSceneLoader Loader;
    public GameObject[] objects;

    public Camera mainCamera;

    /// <summary>
    /// Animated for every language, whichever locale text is shown.
    /// </summary>
    public GKObject[] dots;

    string assetName;

	void Start () 
	{
        Singleton<BookStorePrefs>.instance.SetInt("notFromScene", 0);
		Singleton<BookStorePrefs>.instance.Save();
        Loader = this;
		LanguagesManager languages = LanguagesManager.sharedObject();
        foreach (var locale in loaderText)
        {
            // The flag passed in shows the text for the current language and hides all others in
            // one call.
            CustomFunctions.SetActiveRecursively(locale.loaderText.gameObject, languages.currentLanguage == locale.localeName);
        }


        loaderPixel.opacity = 1;
        loaderPixel.gameObject.SetActive(true);
        Tween.OpacityTo(loaderPixel, "to", 0, "time", 2, "oncomplete", new TweenCallback(delegate()
        {
            loaderPixel.gameObject.SetActive(false);
            Invoke("loadScene2", 1);
        }));

        StartCoroutine(CountDots(dots, 0.5f));
    }

    void loadScene2()
    {

        loaderPixel.gameObject.SetActive(true);
        StartCoroutine("loadScene");
    }

    IEnumerator loadScene()
    {

        string sceneName = "MainMenu";
        string environmentName = "MainMenu";

        Singleton<BookStorePrefs>.instance.SetInt("Launch", 3);
        Singleton<BookStorePrefs>.instance.Save();

        if (Singleton<BookStorePrefs>.instance.HasKey("SceneToLoad"))
        {
            sceneName = Singleton<BookStorePrefs>.instance.GetString("SceneToLoad");
        }

        Singleton<BooksManager>.instance.currentBook = sceneName;

        if (Singleton<BookStorePrefs>.instance.HasKey("Environment"))
        {
            // Extraction runs when Environment is 1, or when the key exists and SceneToLoad is
            // "scroll", and it finishes before any scene loads.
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
        if (Singleton<BookStorePrefs>.instance.HasKey("Environment") && Singleton<BookStorePrefs>.instance.GetInt("Environment") == 1)
        {
            AsyncOperation envAsync = Application.LoadLevelAdditiveAsync(environmentName);
            yield return envAsync;
        }

        // Clearing Environment makes the environment request one-shot.
        Singleton<BookStorePrefs>.instance.SetInt("Environment", 0);
        Singleton<BookStorePrefs>.instance.Save();
        AsyncOperation async1 = Application.LoadLevelAdditiveAsync(sceneName);
        // Unity stops the load at progress 0.9 until activation is allowed, so the loop waits for
        // that value.
        async1.allowSceneActivation = false;
        while (async1.progress < 0.9f)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        // loaderPixel fades in over two seconds, and only then is the loaded scene allowed to
        // activate.
        Tween.OpacityTo(loaderPixel, "to", 1, "time", 2, "oncomplete", new TweenCallback(delegate()
        {
            async1.allowSceneActivation = true;
            Invoke("CleanUp", 0.5f);
        }));
    }

    /// <summary>
    /// Fires on each level load, including additive ones.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        MainMenu.mainMenu = null;
    }

    /// <summary>
    /// Destroys the configured objects, the fader, this loader and its camera, then frees unused
    /// assets.
    /// </summary>
    void CleanUp()
    {
        foreach (var obj in objects)
        {
            DestroyImmediate(obj, true);
        }
        DestroyImmediate(loaderPixel, true);
        DestroyImmediate(this.gameObject, true);
        mainCamera.depth = -2;
        DestroyImmediate(this.mainCamera, true);
        Resources.UnloadUnusedAssets();
    }
	
	/// <summary>
	/// Shows dots up to index count, advancing one per interval and wrapping after the last; it
	/// loops until the object goes away.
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
