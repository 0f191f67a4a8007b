/*
 * Loading-screen controller that, before loading the requested scene, can unpack an expansion
 * archive into the cache folder for the current language. Awake hides the progress bar, Update
 * scrolls its stripes, and Start fades loaderPixel out, schedules loadScene and forms VKontakte
 * invite bonuses for Russian. loadScene copies the archive from the path in ObbMainPath, unzips
 * it, and extracts each pre-open book and the banners while driving one progress bar. It then
 * loads the environment and the target scene additively, and fades loaderPixel in before
 * destroying the loader objects.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using VK;

public partial class SceneLoader : MonoBehaviour {
	
	public LoaderLocale[] loaderText;

	public GKObject loaderPixel;
	
	public static SceneLoader Loader;

	public GameObject[] objects;
	public Camera mainCamera;
	private string assetName;
	
	public GameObject progressGo;
	public Material progressMaterial;
	
	private bool startExtractionOfpreOpenBooks = false;
	
	private long offsetX= 0;
	
	/// <summary>
	/// offsetX steps through 0..59 and moves the stripes 1/15 per frame. Sixty steps make exactly
	/// four whole texture widths, so wrapping to 0 keeps the pattern position when the texture
	/// repeats. The speed follows the frame rate.
	/// </summary>
	void Update(){
		if(progressMaterial != null){
			progressMaterial.SetTextureOffset("_Stripes", new Vector2(-offsetX/15f, 0));
			offsetX = (offsetX+1)%60;
		}
	}
	
	void Awake(){
		if (progressGo != null) {
			CustomFunctions.SetActiveRecursively(progressGo, false);
		}
		// 0.09 is the progress floor, since SetProgress ignores anything lower.
		progressMaterial.SetFloat("_Progress", 0.09f);
		// Bundles and unused resources from the previous scene are released before loading starts.
		Singleton<AssetBundleManager2>.instance.unloadAllAssets();
		Resources.UnloadUnusedAssets ();
	}

	void Start () {
		Singleton<BookStorePrefs>.instance.SetInt("notFromScene", 0);
		Singleton<BookStorePrefs>.instance.Save();
		
		Loader = this;
		LanguagesManager lm = LanguagesManager.sharedObject();
		foreach(LoaderLocale lt in loaderText){
			CustomFunctions.SetActiveRecursively(lt.loaderText.gameObject, lm.currentLanguage == lt.localeName);
		}
		
		//Set loader visibility
		loaderPixel.opacity = 1;
		loaderPixel.gameObject.SetActive(true);
		Tween.OpacityTo(new object[]
		{
			loaderPixel,
			"to", 0,
			"time", 2f,
			
			"oncomplete", new TweenCallback(()=>{
				loaderPixel.gameObject.SetActive(false);
				Invoke("loadScene2", 1);
			})
		});
		
		// Invite bonuses are formed only for Russian. If the SDK is not initialized yet, they wait
		// for the Init callback.
		if(LanguagesManager.sharedObject().currentLanguage == "ru"){
			if(!VKontakte.IsInitialized){
				VKontakte.Init(()=>{
					Debug.Log ("SceneLoader Start VKontakte.Init ");
					Singleton<VKFriendsManager>.instance.FormInviteBonuses();
				});
			}else{
				Singleton<VKFriendsManager>.instance.FormInviteBonuses();
			}
		}
	}
	
	void loadScene2(){
		loaderPixel.gameObject.SetActive(true);
		StartCoroutine("loadScene");
	}
	
	void SetProgress(float progress){
		if(progress < 0.09f) return;
		progressMaterial.SetFloat("_Progress", progress);
	}
	
	IEnumerator loadScene() {
		string sceneName = "MainMenu";
		
		// ObbUnzip
		var mainPath = PlayerPrefs.GetString("ObbMainPath", String.Empty);
		var destFileName = CustomFunctions.CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(),LanguagesManager.sharedObject().currentLanguage);
		string obb = destFileName+"/obb.zip";
		// Runs when a source path is stored or an earlier obb.zip still sits in the language cache
		// folder. An existing archive is reused without copying.
		if(!String.IsNullOrEmpty(mainPath) || File.Exists(obb)){

			// download new
			if(!File.Exists(obb)){
				float dstart = Time.time;
				string uri = "file://"+mainPath;
				Debug.Log ("downloading "+uri);
				var www = new WWW( uri );
				yield return www;
				
			    if (www.error != null){
			        Debug.Log ("wwww error "+ www.error);
			    }
			    else{
					// создаем директорию на кэш для обб и языка если нужно
					if (!Directory.Exists(destFileName)){
						Directory.CreateDirectory(destFileName);
					}
					
					Debug.Log ("DownloadOBB end "+(Time.time-dstart));
					File.WriteAllBytes(obb, www.bytes);
					www.Dispose();
				}
			}
			// remove path
			PlayerPrefs.DeleteKey("ObbMainPath");
			PlayerPrefs.Save();
	
			// unzip
			bool isObbExist = File.Exists(obb);
			Debug.Log("isObbExist "+isObbExist);
			if (isObbExist) {
				startExtractionOfpreOpenBooks = true;
			}
	
			if(startExtractionOfpreOpenBooks){
				float totalProgress = 0;
				
				var passsword = Singleton<ConstantsManager>.instance.GetConstant("zippassword");
				var preOpenbooks = Singleton<BooksManager>.instance.GetPreOpenNotDownloadedBooks();
				
				Debug.Log("preOpenbooks count"+preOpenbooks.Count);
				
				if(preOpenbooks.Count > 0){
				
					Debug.Log ("Unzipping start "+obb);
					float obbUnzipTime = Time.time;
					if (progressGo != null) {
						CustomFunctions.SetActiveRecursively(progressGo, true);
					}
					progressMaterial.SetFloat("_Progress", 0.09f);
			
					// Progress is split three ways: unzip 0–0.5, books 0.45 shared evenly, banners
					// 0.05. percent/99 maps 99 to 0.5, and percents up to about 17 stay under
					// 0.09, so the bar holds at its floor at first. With three books each gets
					// 0.15: 0.5→0.65→0.8→0.95, then the banners reach 1.0.
					yield return StartCoroutine(Singleton<DownloadBinding>.instance.unzip_File(obb,destFileName,passsword, delegate(int percent){
						totalProgress = Mathf.Lerp(0,0.5f,percent/99f);
						SetProgress(totalProgress);
					}));
					
					Debug.Log ("Unzipping end time : "+obb +" "+(Time.time - obbUnzipTime));
					
					float step = 1f/preOpenbooks.Count;
					
					float extractionTotalPart = 0.45f;
					float booksExtractProgress = totalProgress;
					foreach(var book in preOpenbooks){

						float tm = Time.time;
						Debug.Log ("ExtractZipBundles started "+book.sceneName);
						
						yield return StartCoroutine(ExtractZipBundles (book.sceneName ,destFileName, delegate(float percent){
							totalProgress = booksExtractProgress+Mathf.Lerp(0,step*extractionTotalPart,percent);
							SetProgress(totalProgress);
						}));
						// booksExtractProgress becomes the base for the next book, so each book's
						// callback fills only its own share.
						booksExtractProgress += step*extractionTotalPart;
	
						Debug.Log ("ExtractZipBundles finished "+ (Time.time - tm));
						// Each book is flagged as downloaded right after its bundles are
						// extracted, before UpdateBooks is called with the whole list.
						book.isDownloaded = true;
					}
	
					Debug.Log ("Extract banners started ");
					float tm2 = Time.time;
					yield return StartCoroutine(ExtractBanners (destFileName, delegate(float percent){
						totalProgress =  booksExtractProgress+Mathf.Lerp(0,0.05f,percent);
						SetProgress(totalProgress);
					}));
					booksExtractProgress+=0.05f;
	
					Debug.Log ("Extract banners finished " + (Time.time - tm2));

					
					Singleton<BooksManager>.instance.UpdateBooks(preOpenbooks, false);
					// Index 0 is valid here because this block runs only when the list is not
					// empty.
					Singleton<BooksManager>.instance.UpdateBook(preOpenbooks[0],false,true);
				}
			}
	
			// remove obb
			if (Directory.Exists(destFileName)) {
				string[] delList = Directory.GetFiles(destFileName, "*.zip");
				foreach (string delFile in delList) {
					File.Delete (delFile);
				}
			}
		}

		
		if(Singleton<BookStorePrefs>.instance.HasKey("SceneToLoad")){
			sceneName = Singleton<BookStorePrefs>.instance.GetString("SceneToLoad");
		}
		
		Singleton<Analytics>.instance.LogScreen(sceneName,AnalyticsType.LOCALYTICS|AnalyticsType.GA|AnalyticsType.HISTORY);
		Singleton<BooksManager>.instance.currentBook = sceneName;
		
		// Marks the target scene as visited; the Save call below persists it.
		Singleton<BookStorePrefs>.instance.SetInt("IsVisited_"+sceneName,1);
		// An environment loads only for a target other than MainMenu, when Environment is 1 and
		// EnvironmentToLoad exists. This path does no bundle extraction.
		if(Singleton<BookStorePrefs>.instance.HasKey("Environment") && sceneName!="MainMenu"){
			if(Singleton<BookStorePrefs>.instance.GetInt("Environment") == 1){
				if(Singleton<BookStorePrefs>.instance.HasKey("EnvironmentToLoad")){
				string environmentName = "MainMenu";
				environmentName = Singleton<BookStorePrefs>.instance.GetString("EnvironmentToLoad");
					AsyncOperation async = Application.LoadLevelAdditiveAsync(environmentName);
					yield return async;
				}
			}
		}
		Singleton<BookStorePrefs>.instance.SetInt("Environment", 0);
		Singleton<BookStorePrefs>.instance.Save();
		// The scene activates as soon as it finishes loading, before loaderPixel fades back in.
		AsyncOperation async1 = Application.LoadLevelAdditiveAsync(sceneName);
		yield return async1;
		
		Resources.UnloadUnusedAssets();
		
		
		// Once loaderPixel is fully opaque, the loader objects and camera are destroyed directly
		// in the callback, with no delay.
		Tween.OpacityTo(new object[]
		{
			loaderPixel,
			"to", 1,
			"time", 2f,
			
			"oncomplete", new TweenCallback(()=>{
				foreach(GameObject e in objects){
					DestroyImmediate(e, true);
				}
		
		
				DestroyImmediate(loaderPixel, true);
				DestroyImmediate(gameObject, true);
				mainCamera.depth = -2;
				DestroyImmediate(mainCamera, true);
		})
		});
	}
	
	
	void OnLevelWasLoaded(int level) {
		MainMenu.mainMenu = null;
	}

	/// <summary>
	/// Unzips pathToZips/banners plus the suffix plus .zip into pathToZips/banners, and scales the
	/// 0–100 percent to 0–1 for the caller.
	/// </summary>
	private IEnumerator ExtractBanners(string pathToZips, Action<float> progress){
		var suffix = CustomFunctions.GetRightSuffix (AssetType.ZIP);
		var destFileName = CustomFunctions.CombinePath(pathToZips, "banners");
		
		var password = Singleton<ConstantsManager>.instance.GetConstant("zippassword");
		
		yield return StartCoroutine(Singleton<DownloadBinding>.instance.unzip_File(destFileName+suffix+".zip", destFileName,password, delegate(int percent){
			progress(Mathf.Lerp(0,1,percent/100f));
		}));
	}
}
