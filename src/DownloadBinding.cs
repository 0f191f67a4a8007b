/*
 * Downloads, unpacks and locates the content packages of books in a per-language caches folder. A
 * book is four folders: the pages folder named after its scene, plus that path with "_sounds",
 * "_music" and "_atlas" appended. SaveAssetBundle picks which zips to fetch, fills
 * downloadFileList (URL to destination folder) and runs DownloadAndUnzip, which downloads each
 * through download_File, extracts it with unzip_File and deletes the zip. Progress goes out
 * through percent (0–100) and currentProgress (0–1), each package worth a quarter. Once canceled
 * or connectionError is set, the remaining packages are skipped and onFinish is not called.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

public class DownloadBinding : Singleton<DownloadBinding> {

	/// <summary>
	/// Called by SaveAssetBundle with the book and "success" after the download loop ends with
	/// neither canceled nor connectionError set; when null, nothing is called.
	/// </summary>
	public DownloadingCallback  onFinish;
	// A book's four packages, each a zip on the server and a folder in the caches.
	public static readonly AssetType[] bookPackages = { AssetType.ASSET, AssetType.AUDIO, AssetType.MUSIC, AssetType.ATLAS };
	/// <summary>
	/// Set by DownloadCanceled; download_File checks it each frame, and DownloadAndUnzip stops
	/// after the current package when it is true.
	/// </summary>
	public bool 				canceled					= false;
	/// <summary>
	/// Set when a download reports an error, ends unfinished, or makes no progress for 15 seconds;
	/// it also ends download_File's wait loop and stops DownloadAndUnzip.
	/// </summary>
	public bool 				connectionError				= false;
	/// <summary>
	/// The book's four folder paths, set by InitPaths: pages uses the bare book path and the others
	/// add a suffix.
	/// </summary>
	private string 				pagesDataPath;
    private string 				atlasDataPath;
	private string 				soundsDataPath;
	private string 				musicDataPath;
    /// <summary>
    /// Overall percent, 0–100: the current download's progress times 25 plus additionalPercent.
    /// Example: two packages already present (additionalPercent 50) and the third at progress 0.5
    /// gives 62.5.
    /// </summary>
    public float 				percent						= 0;
	public float 				currentProgress				= 0;
	/// <summary>
	/// Percent already earned by packages present on disk (set by PercentsCounting) or finished in
	/// this run (DownloadAndUnzip adds 25 after each).
	/// </summary>
	public float 				additionalPercent			= 0;
    /// <summary>
    /// Offset for currentProgress: 25 per package folder that already existed, plus 25 added by
    /// download_File at the start of every zip after the first in a run.
    /// </summary>
    public float                additionalPercentCurrent	= 0;
    /// <summary>
    /// When true, SaveAssetBundle queues all four packages and DownloadAndUnzip deletes each
    /// existing folder before extracting, so the book is replaced rather than topped up.
    /// </summary>
    public bool downloadAgain;
    /// <summary>
    /// Checked by downloadAdvPages only before it starts; setting it later does not stop a download
    /// already under way.
    /// </summary>
    public bool             stopAdvDownloading=false;

    /// <summary>
    /// 1-based position of the zip DownloadAndUnzip is working on; download_File uses it to tell
    /// the first zip from later ones.
    /// </summary>
    private int             currentZip;
	
	/// <summary>
	/// Native entry point resolved from code linked into the player itself ("__Internal").
	/// </summary>
	[DllImport("__Internal")]
	private static extern void unzipFile (string fileUrl, string filePath, string password);

    /// <summary>
    /// Queue for DownloadAndUnzip: each key is a zip URL and each value is the destination folder
    /// path without ".zip"; the zip is saved next to that folder as value + ".zip".
    /// </summary>
    public Dictionary<string, string> downloadFileList = new Dictionary<string, string>();

    public override void Init()
	{
		base.Init ();
	}

    /// <summary>
    /// Downloads one URL into filePath frame by frame, updating the progress fields, and writes the
    /// bytes only if the request finished without error. It yields no result; failure shows only
    /// through connectionError.
    /// </summary>
    public IEnumerator download_File(string fileUrl, string filePath)
    {	
		Singleton<iOSBinding>.instance.Log(fileUrl);
		percent = 0;
        // From the second zip on, the previous zip's quarter is credited to currentProgress.
        // Example: with nothing on disk, zip 1 runs 0→0.25, then zip 2 starts with
        // additionalPercentCurrent at 25 and runs 0.25→0.5.
        if (currentZip > 1)
        {
            additionalPercentCurrent += 25; 
        }
		float	startTime = Time.timeSinceLevelLoad ;
		float	prevProgress = 0;
		
		var www = new WWW(fileUrl);
		// Polls once per frame until the request finishes, fails, or the timeout sets
		// connectionError.
		while(!www.isDone && www.error == null && !connectionError)
		{
			if(www.progress != prevProgress)
			{
				startTime = Time.timeSinceLevelLoad;
			}
			//если с указаныем урл проблемы или появился интернет, то мы получим ошибку, это решает эту проблему (ставим время последней проверки прогресса - сейчас и если с момента загрузки прошло больше 15 секунд, то таймаут ставим, так как с тех пор не было никакоой пользы
			if(Time.timeSinceLevelLoad > startTime + 15  )
			{
				connectionError = true;
				Singleton<iOSBinding>.instance.Log("Connection timeout error: ");
			}
			else
			{
				// Cancel is checked only while the timeout has not fired; on cancel the request is
				// disposed and nothing is written.
				if (canceled) {
					www.Dispose ();
					www = null;
					yield break;
				}
			
				percent = www.progress * 25 + additionalPercent;
				currentProgress = www.progress / 4 + additionalPercentCurrent/100;
				prevProgress = www.progress;
				yield return null;
			}
		}

		// After the loop, this package's full quarter is reported even if it failed, before the
		// error check below.
		currentProgress = 0.25f + additionalPercentCurrent / 100;
		percent = 25 + additionalPercent;

        // An error or an unfinished request (timeout or connectionError already set) ends here
        // with filePath unwritten, and the flags decide what the caller does next.
        if (www.error != null || !www.isDone) {
			connectionError = true;
			Singleton<iOSBinding>.instance.Log("Downloading error: " + www.error);
			yield break;
		}
		
		var data = www.bytes;
		// Overwrites any existing file at filePath.
		File.WriteAllBytes(filePath, data);	
		www.Dispose ();
	}

	public void StopCurrentDownload()
	{
	}

    /// <summary>
    /// Like download_File but with no timeout, cancel check or progress reporting: it waits as long
    /// as the request takes and writes the file only on success, so callers test File.Exists to see
    /// whether it worked.
    /// </summary>
    public IEnumerator download_AdvFile(string fileUrl, string filePath)
    {
		Singleton<iOSBinding>.instance.Log("********************* " + fileUrl + "\t" + filePath);
       var www = new WWW(fileUrl);
		while(!www.isDone )
		{
			yield return null;
		}

		if (www.error != null) {
			Singleton<iOSBinding>.instance.Log("Downloading error: " + www.error+ "\t" + fileUrl+ "\t" + filePath);
			yield break;
		}
		
		var data = www.bytes;
		File.WriteAllBytes(filePath, data);	
		www.Dispose ();
	}

	public void DownloadCanceled(){
		canceled = true;
		// Stops every coroutine on this component, including a running download or unzip, and
		// empties the queue; canceled stays true for later checks.
		StopAllCoroutines ();
		downloadFileList.Clear ();
	}

    /// <summary>
    /// Fetches one extra pages archive to path + ".zip", unzips it into path with an empty password
    /// and deletes the zip; a failed download leaves no zip, so nothing is extracted.
    /// </summary>
    public IEnumerator downloadAdvPages (string url, string path)
    {
        if (!IsDirectoryExists(CustomFunctions.CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage)))
        {
            Directory.CreateDirectory(CustomFunctions.CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage));
        }
        if (stopAdvDownloading)
        {
            yield break;
        }
        yield return StartCoroutine(download_AdvFile(url, path + ".zip"));
        if (File.Exists(path + ".zip"))
        {
            yield return StartCoroutine(unzip_File(path + ".zip", path, String.Empty));

            File.Delete(path + ".zip");
        }
    }
        
    /// <summary>
    /// Works through downloadFileList in its enumeration order, one zip at a time, and stops at the
    /// first package that ends canceled or with connectionError, leaving later entries untouched.
    /// </summary>
    public IEnumerator DownloadAndUnzip()
    {
		if(!IsDirectoryExists(CustomFunctions.CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage)))
        {
            Directory.CreateDirectory(CustomFunctions.CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage));
        }

        //zips downloader by download zip
        var pathsKeys = downloadFileList.Keys;
        currentZip = 0;
        // The same archive password is used for every queued package.
        string passsword = Singleton<ConstantsManager>.instance.GetConstant("zippassword");
		foreach (var key in pathsKeys) {
            currentZip++;
			yield return StartCoroutine(download_File(key, downloadFileList[key] + ".zip"));

            yield return new WaitForSeconds(0.3f);

			// Only a successful download earns its 25 in additionalPercent and gets extracted;
			// otherwise the loop ends.
			if (!canceled && !connectionError) {
				additionalPercent += 25;
				if (!downloadAgain) {
					yield return StartCoroutine (unzip_File (downloadFileList [key] + ".zip", downloadFileList [key], passsword));
					File.Delete (downloadFileList [key] + ".zip");
				} else {
					// Removing the old folder first keeps files from an earlier copy out of the
					// freshly extracted one.
					if (Directory.Exists (downloadFileList [key])) {
						Directory.Delete (downloadFileList [key], true);
					}
					yield return StartCoroutine (unzip_File (downloadFileList [key] + ".zip", downloadFileList [key], passsword));
					File.Delete (downloadFileList [key] + ".zip");
				}
			} else {
				break;
			}
		}
    }

    /// <summary>
    /// Runs ZipArchive.Extract as a child coroutine and resumes the caller only when it completes;
    /// progress is passed through unchanged.
    /// </summary>
    public IEnumerator unzip_File(string fileUrl, string filePath, string password, Action<int> progress = null)
    {
        ZipArchive zip = new ZipArchive();
        yield return StartCoroutine(zip.Extract(fileUrl, filePath, password, progress));
    }

    /// <summary>
    /// Book path in the caches: &lt;caches&gt;/&lt;current language&gt;/&lt;bookName&gt;. The other
    /// three package folders are this path plus "_sounds", "_music" or "_atlas".
    /// </summary>
    private static string getParentFolderForBook(string bookName)
    {
        return CustomFunctions.CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage, bookName);
    }

    /// <summary>
    /// The same book path under StreamingAssets, without a language folder.
    /// </summary>
    private static string getStreamingFolderForBook(string bookName)
    {
        return CustomFunctions.CombinePath(Application.streamingAssetsPath, bookName);
    }

    /// <summary>
    /// Must run before the path fields are read; PercentsCounting and SaveAssetBundle call it for
    /// the current book.
    /// </summary>
    private void InitPaths(string sceneName) 
    {
        string sceneParentFolder = getParentFolderForBook(sceneName);
		pagesDataPath 	= sceneParentFolder;
        soundsDataPath  = sceneParentFolder + "_sounds";
		musicDataPath	= sceneParentFolder + "_music";
        atlasDataPath   = sceneParentFolder + "_atlas";
    }

    /// <summary>
    /// Returns the four cache folders of a book in the order pages, sounds, music, atlas, and
    /// creates the language folder if it is missing.
    /// </summary>
    public List<string> getCacheDirectoriesForBoook(string sceneName)
    {
        List<string> result = new List<string>();
        string languageFolder = CustomFunctions.CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage);
        if (!IsDirectoryExists(languageFolder))
        {
            Directory.CreateDirectory(languageFolder);
        }
        string currentBook = CustomFunctions.CombinePath(languageFolder, sceneName);
        result.Add(currentBook);
        result.Add(currentBook + "_sounds");
        result.Add(currentBook + "_music");
        result.Add(currentBook + "_atlas");
        return result;
    }

    public static bool IsDirectoryExists(string path)
    {
        if (Directory.Exists(path))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A missing folder counts as empty, and only files directly inside are counted, so a folder
    /// holding only subfolders is empty too.
    /// </summary>
    public static bool IsDirectoryEmpty(string path)
    {
        if (!IsDirectoryExists(path))
        {
            return true;
        }
        else
        {
            int filesCount = Directory.GetFiles(path).Length;
            if (filesCount > 0)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Builds &lt;base&gt;&lt;sceneName&gt;&lt;type string&gt;&lt;suffix&gt;.zip; Android uses
    /// zipsDownloadUrl and every other platform uses zipsDownloadLocalUrl.
    /// </summary>
    private string GetURL(string sceneName, AssetType type)
    {
        string end = CustomFunctions.EnumStringValue(type) + CustomFunctions.GetRightSuffix(type);
        var local = Singleton<BooksManager>.instance.zipsDownloadLocalUrl;
        var global = Singleton<BooksManager>.instance.zipsDownloadUrl;
        Debug.Log(global + sceneName + end + ".zip");
        return Application.platform == RuntimePlatform.Android ? global + sceneName + end + ".zip" : local + sceneName + end + ".zip";
    }

    /// <summary>
    /// Sets additionalPercent to 25 for each package folder already present, giving 0–100;
    /// additionalPercentCurrent is reset to 0 here.
    /// </summary>
    private void PercentsCounting(BookDescr item)
    {
        additionalPercentCurrent = 0;
        additionalPercent = 0;

        InitPaths(item.sceneName);
        if (IsDirectoryExists(pagesDataPath))
        {
            additionalPercent += 25;
        }
        if (IsDirectoryExists(soundsDataPath))
        {
            additionalPercent += 25;
        }
        if (IsDirectoryExists(musicDataPath))
        {
            additionalPercent += 25;
        }
        if (IsDirectoryExists(atlasDataPath))
        {
            additionalPercent += 25;
        }
    }

    /// <summary>
    /// A book counts as downloaded when all four folders exist in the caches or all four exist
    /// under StreamingAssets; a mix, such as three in the caches and one shipped, returns false.
    /// </summary>
    public static bool IsBookDownloaded(BookDescr item)
    {
        string parentPath = getParentFolderForBook(item.sceneName);
        string streamingFolder = getStreamingFolderForBook(item.sceneName);

        string pagesDataPath = parentPath;
        string soundsDataPath = parentPath + "_sounds";
        string musicDataPath = parentPath + "_music";
        string atlasDataPath = parentPath + "_atlas";

        string pagesDataPathSA = streamingFolder;
        string soundsDataPathSA = streamingFolder + "_sounds";
        string musicDataPathSA = streamingFolder + "_music";
        string atlasDataPathSA = streamingFolder + "_atlas";

        if (!IsDirectoryExists(pagesDataPath) ||
            !IsDirectoryExists(soundsDataPath) ||
            !IsDirectoryExists(musicDataPath) ||
            !IsDirectoryExists(atlasDataPath))
        {
            if (!IsDirectoryExists(pagesDataPathSA) ||
               !IsDirectoryExists(soundsDataPathSA) ||
               !IsDirectoryExists(musicDataPathSA) ||
               !IsDirectoryExists(atlasDataPathSA))
            {
                return false;
                }
        }
        return true;
    }

    /// <summary>
    /// Queues the packages a book needs, downloads them, then calls onFinish. Normally only missing
    /// folders are queued, and the folders already present preset both progress offsets; with
    /// downloadAgain both offsets start at 0 and all four packages are queued.
    /// </summary>
    public IEnumerator SaveAssetBundle(BookDescr item)
    {
        if (!downloadAgain)
        {
            PercentsCounting(item);
        }
        else
        {
            additionalPercent = 0;
        }
        InitPaths(item.sceneName);
        // Cleared first because Dictionary.Add throws on a key left over from an earlier run.
        downloadFileList.Clear();
        additionalPercentCurrent = 0;
        if (!downloadAgain)
        {


            if (IsDirectoryExists(pagesDataPath))
            {
                additionalPercentCurrent += 25;
            }
            if (IsDirectoryExists(soundsDataPath))
            {
                additionalPercentCurrent += 25;
            }
            if (IsDirectoryExists(musicDataPath))
            {
                additionalPercentCurrent += 25;
            }
            if (IsDirectoryExists(atlasDataPath))
            {
                additionalPercentCurrent += 25;
            }



            // Example: if only the music folder is missing, one URL is queued and
            // additionalPercent and additionalPercentCurrent are both 75, so percent runs 75→100
            // and currentProgress runs 0.75→1.
            if (!IsDirectoryExists(pagesDataPath))
            {
                downloadFileList.Add(GetURL(item.sceneName, AssetType.ASSET), pagesDataPath);
            }
            if (!IsDirectoryExists(soundsDataPath))
            {
                downloadFileList.Add(GetURL(item.sceneName, AssetType.AUDIO), soundsDataPath);
            }
            if (!IsDirectoryExists(musicDataPath))
            {
                downloadFileList.Add(GetURL(item.sceneName, AssetType.MUSIC), musicDataPath);
            }
            if (!IsDirectoryExists(atlasDataPath))
            {
                downloadFileList.Add(GetURL(item.sceneName, AssetType.ATLAS), atlasDataPath);
            }
        }
        else
        {
            downloadFileList.Add(GetURL(item.sceneName, AssetType.ASSET), pagesDataPath);
            downloadFileList.Add(GetURL(item.sceneName, AssetType.AUDIO), soundsDataPath);
            downloadFileList.Add(GetURL(item.sceneName, AssetType.MUSIC), musicDataPath);
            downloadFileList.Add(GetURL(item.sceneName, AssetType.ATLAS), atlasDataPath);
        }
        yield return StartCoroutine(DownloadAndUnzip());
        if (!canceled && !connectionError && onFinish != null)
        {
            onFinish(item, "success");
        }
        // The coroutine ends 0.8 seconds after the callback, so code yielding on it resumes only
        // then.
        yield return new WaitForSeconds(0.8f);
    }

    //Cinderella eurobundle
    public IEnumerator SaveEuroBundles(string sceneName)
    {
        // Only the music, sounds and atlas packages of this one tale are copied from the zips
        // shipped in StreamingAssets into the caches and unzipped; the pages package is not
        // handled here, and a package whose folder already exists is skipped.
        string[] type = new string[] { "_music", "_sounds", "_atlas" };

        string tale = "Cinderella";
        string destFileName = CustomFunctions.CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage, tale);
        string sourceFileName = CustomFunctions.CombinePath(Application.streamingAssetsPath, "AssetBundlesZips", LanguagesManager.sharedObject().currentLanguage, "Amazon", tale);
        string passsword = Singleton<ConstantsManager>.instance.GetConstant("zippassword");

        if (!IsDirectoryExists(CustomFunctions.CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage)))
        {
            Directory.CreateDirectory(CustomFunctions.CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage));
        }

        for (int i = 0; i < type.Length; i++)
        {
            if (!Directory.Exists(destFileName + type[i]))
            {
                // On Android the zip is read through WWW and written out; elsewhere File.Copy is
                // used, which throws if a zip of that name is already in the caches.
                if (Application.platform == RuntimePlatform.Android)
                {
                    var reader = new WWW(sourceFileName + type[i] + ".zip");

                    while (!reader.isDone)
                    {
                        yield return null;
                    }

                    File.WriteAllBytes(destFileName + type[i] + ".zip", reader.bytes);
                }
                else
                {
                    File.Copy(sourceFileName + type[i] + ".zip", destFileName + type[i] + ".zip");
                }
                
                yield return StartCoroutine(unzip_File(destFileName + type[i] + ".zip", destFileName + type[i], passsword));

                File.Delete(destFileName + type[i] + ".zip");
            }
        }
    }

    /// <summary>
    /// Like SaveEuroBundles, for any book shipped in StreamingAssets: each of its four package
    /// archives whose folder is not yet in the caches is copied out and unzipped. A book that is
    /// not shipped (or a scene with no packages, such as "scroll") has no archives and is skipped.
    /// </summary>
    public IEnumerator ExtractBundlesFromStreamingAssets(string sceneName)
    {
        string languageFolder = CustomFunctions.CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage);
        string sourceFileName = CustomFunctions.CombinePath(Application.streamingAssetsPath, "AssetBundlesZips", LanguagesManager.sharedObject().currentLanguage, "Amazon", sceneName);
        string passsword = Singleton<ConstantsManager>.instance.GetConstant("zippassword");

        if (!IsDirectoryExists(languageFolder))
        {
            Directory.CreateDirectory(languageFolder);
        }

        // Each package is handled on its own: one whose folder is already present, or whose
        // archive is not shipped, is skipped and the rest still go on.
        foreach (AssetType type in bookPackages)
        {
            string suffix = CustomFunctions.EnumStringValue(type);
            string destFileName = CustomFunctions.CombinePath(languageFolder, sceneName + suffix);
            if (Directory.Exists(destFileName))
            {
                continue;
            }
            // On Android StreamingAssets sit inside the package and are read through WWW.
            if (Application.platform == RuntimePlatform.Android)
            {
                var reader = new WWW(sourceFileName + suffix + ".zip");
                while (!reader.isDone)
                {
                    yield return null;
                }
                // A failed read means the archive is not in the package, so that package is
                // skipped without writing a file.
                if (!string.IsNullOrEmpty(reader.error))
                {
                    continue;
                }
                File.WriteAllBytes(destFileName + ".zip", reader.bytes);
            }
            else if (File.Exists(sourceFileName + suffix + ".zip"))
            {
                // Overwriting replaces a zip left behind by an interrupted run instead of
                // throwing.
                File.Copy(sourceFileName + suffix + ".zip", destFileName + ".zip", true);
            }
            else
            {
                continue;
            }

            // Extracts with the same archive password as downloaded packages, then deletes the
            // copied zip so only the folder remains.
            yield return StartCoroutine(unzip_File(destFileName + ".zip", destFileName, passsword));

            File.Delete(destFileName + ".zip");
        }
    }

    /// <summary>
    /// Copies a folder's files, and its subfolders recursively when copySubDirs is set, yielding a
    /// frame after each file so a large tree is spread over many frames; CopyTo with false throws
    /// when a destination file already exists.
    /// </summary>
    IEnumerator DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
        // Get the subdirectories for the specified directory.
        DirectoryInfo dir = new DirectoryInfo(sourceDirName);
        DirectoryInfo[] dirs = dir.GetDirectories();
        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException(
                "Source directory does not exist or could not be found: "
                + sourceDirName);
        }

        // If the destination directory doesn't exist, create it.
        if (!Directory.Exists(destDirName))
        {
            Directory.CreateDirectory(destDirName);
        }

        // Get the files in the directory and copy them to the new location.
        FileInfo[] files = dir.GetFiles();
        foreach (FileInfo file in files)
        {
            string temppath = Path.Combine(destDirName, file.Name);
            file.CopyTo(temppath, false);
            yield return null;
        }

        // If copying subdirectories, copy them and their contents to new location.
        if (copySubDirs)
        {
            foreach (DirectoryInfo subdir in dirs)
            {
                string temppath = Path.Combine(destDirName, subdir.Name);
                // Each subfolder is copied as a nested coroutine that finishes before the next one
                // starts.
                yield return StartCoroutine(DirectoryCopy(subdir.FullName, temppath, copySubDirs));
            }
        }
    }

    public IEnumerator CopyFoldersFromStreamingAssets(string taleName)
    {
        yield break;
    }
}
