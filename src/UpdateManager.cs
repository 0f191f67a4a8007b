/*
 * When the instance is first created, it checks whether the app was updated or whether the cache
 * folder for the current language already has content. If either is true, it clears the saved
 * continue-reading preferences. Then, depending on the locale and the previous version, it deletes
 * cached book data, marks books as not downloaded and sets needToExtractObb.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UpdateManager : Singleton<UpdateManager>
{
	public bool needToExtractObb;
	private string destFileName = string.Empty;
	
	public UpdateManager ()
	{
	}
	public override void Init ()
	{
		Debug.Log ("UpdateManager Init ()");
		base.Init ();
		Debug.Log ("isUpdate = " + Singleton<HistoryManager>.instance.isUpdate + " previousVersion = " + Singleton<HistoryManager>.instance.previousVersion);
		
		destFileName = CustomFunctions.CombinePath (new string[]{
			Singleton<iOSBinding>.instance.GetCachesDirectory (),
			LanguagesManager.sharedObject().currentLanguage
		});
		
		// The condition reduces to isUpdate, or a language cache folder that exists and is not
		// empty.
		if (Singleton<HistoryManager>.instance.isUpdate || (!Singleton<HistoryManager>.instance.isUpdate && (System.IO.Directory.Exists (destFileName) && System.IO.Directory.GetFileSystemEntries (destFileName).Length != 0))) {
			
			Singleton<BookStorePrefs>.instance.DeleteKey ("continueBookPage");
			Singleton<BookStorePrefs>.instance.DeleteKey ("continueBookId");
			Singleton<BookStorePrefs>.instance.DeleteKey ("isContinueRead");
			Singleton<BookStorePrefs>.instance.Save ();
			
			string sPrevVersion = Singleton<HistoryManager>.instance.previousVersion;
			sPrevVersion = sPrevVersion.Length > 0 ? sPrevVersion : "0";
			// Dots are removed before parsing: "1.0.8" becomes 108 and "2.0.1" becomes 201, while
			// an empty version counts as 0. int.Parse throws on any other non-digit.
			int prevVersion = int.Parse (sPrevVersion.Replace (".", string.Empty));
			List<BookDescr> books = Singleton<BooksManager>.instance.GetEnabledBooks (false);
			Debug.Log ("prevVersion " + prevVersion);
			
			string locale = LanguagesManager.sharedObject().currentLanguage;
			
			if (locale == "ru") {
				// For "ru" below 108, the whole language cache folder is deleted and every enabled
				// book is marked as not downloaded.
				if (prevVersion < 108) {
					Debug.Log (" if(prevVersion < 108) prevVersion " + prevVersion);
					if (System.IO.Directory.Exists (destFileName)) {
						System.IO.Directory.Delete (destFileName, true);
					}
					needToExtractObb = true;
					
					foreach (BookDescr book in books) {
						book.isDownloaded = false;
					}
					
				} else if (prevVersion >= 108 && prevVersion < 201) {
					
					
					// For "ru" from 108 to 200, only the non-empty cache directories of pre-open
					// books are deleted. needToExtractObb is set even when nothing was deleted.
					foreach (BookDescr book in books) {
						if (book.isPreOpen) {
							List<string> dirs = Singleton<DownloadBinding>.instance.getCacheDirectoriesForBoook (book.sceneName);
							
							for (int i = 0; i < dirs.Count; i++) {				
								if (!DownloadBinding.IsDirectoryEmpty (dirs [i])) {
									Debug.Log ("Deleting " + dirs [i]);
									System.IO.Directory.Delete (dirs [i], true);
									book.isDownloaded = false;
								}
							}
						}

					}
					needToExtractObb = true;
				}
			} else if (locale == "en") {
				// For "en" below 110, the same per-book cleanup runs. Other locales and newer
				// versions leave the caches alone.
				if (prevVersion < 110) {
					foreach (BookDescr book in books) {
						if (book.isPreOpen) {
							List<string> dirs = Singleton<DownloadBinding>.instance.getCacheDirectoriesForBoook (book.sceneName);
							
							for (int i = 0; i < dirs.Count; i++) {				
								if (!DownloadBinding.IsDirectoryEmpty (dirs [i])) {
									Debug.Log ("Deleting " + dirs [i]);
									System.IO.Directory.Delete (dirs [i], true);
									book.isDownloaded = false;
								}
							}
						}
					}
					
					needToExtractObb = true;
				}	
			}
		}
	}
}
