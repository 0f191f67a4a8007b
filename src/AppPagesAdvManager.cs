/*
 * Keeps a list of apps to advertise, each with two page images, and picks as the current offer the
 * first app that is neither installed on the device nor marked installed in prefs. Init loads the
 * cached list from a binary file, indexes it by objectId, then starts LoadFromParse. LoadFromParse
 * queries the Parse class, rewrites the cache with the fresh list and adds uninstalled apps it has
 * not seen before. DownloadAllPages then fetches the normal and hover images for every indexed app
 * into a cache folder, one app at a time. Nothing is loaded when the current language is "en".
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;

public class AppPagesAdvManager : Singleton<AppPagesAdvManager>
{
    /// <summary>
    /// Set to the first app that qualifies and not replaced while non-null, so a pick from the
    /// cache outranks anything fetched later.
    /// </summary>
    private AppDescr currentApp;
    protected LanguagesManager manager;

    /// <summary>
    /// Keyed by objectId. Holds every cached app plus uninstalled apps first seen on the server,
    /// and decides which images get downloaded.
    /// </summary>
    private Dictionary<string, AppDescr> appDic = new Dictionary<string, AppDescr>();
    private ArrayList appList = new ArrayList();

    /// <summary>
    /// Stops LoadFromParse from starting a second run while a query is still in flight.
    /// </summary>
    private bool isReceiving = false;
    private string filePath = string.Empty;

    #region public custom members

    public AppDescr CurrentApp
    {
        get { return currentApp; }
    }

    #endregion

    public AppPagesAdvManager()
        : base()
    {
    }

    public override void Init()
    {
        base.Init();

        manager = LanguagesManager.sharedObject();

        // For "en" the method returns before filePath is set, so no cache is read, no query
        // starts, and CurrentApp stays null.
        if (manager.currentLanguage == "en") return;

        filePath = Singleton<iOSBinding>.instance.GetCachesDirectory() + "/Parse.apppages";

        if (File.Exists(filePath))
        {
            appList = DeSerializeAppList(filePath);
            // Sorting before the loop matters because the first uninstalled app in comparer order
            // becomes currentApp.
            appList.Sort(new AppDescrComparer());
        }

        foreach (AppDescr appDescr in appList)
        {
            // Dictionary.Add throws on a repeated objectId, so the cached list must hold each id
            // once.
            appDic.Add(appDescr.objectId, appDescr);

            // An app counts as installed if the device reports it, or if a prefs key made of
            // "installed_" plus its package name exists.
            if (currentApp == null && !CustomFunctions.IsAppInstalled(appDescr.package_name) && !Singleton<BookStorePrefs>.instance.HasKey("installed_" + appDescr.package_name))
            {
                currentApp = appDescr;
            }
        }

        StartCoroutine(LoadFromParse());
    }

    /// <summary>
    /// Each app is stored in its hashtable form, and the whole list is encoded with BinMsg and
    /// overwritten in a single write.
    /// </summary>
    public void SerializeApplist(string filename, ArrayList appListToSerialize)
    {
        var data = new ArrayList();
        foreach (AppDescr appDescr in appListToSerialize)
        {
            data.Add(appDescr.GetHashTable());
        }

        byte[] bytes = BinMsg.Encode(data);
        File.WriteAllBytes(filename, bytes);
    }

    public ArrayList DeSerializeAppList(string filename)
    {
        byte[] bytes = File.ReadAllBytes(filename);
        ArrayList data = BinMsg.Decode(bytes) as ArrayList;
        ArrayList appList = new ArrayList();

        // Missing keys fall back to empty strings or 0, so a partial cache still loads.
        foreach (Hashtable hashtable in data)
        {
            AppDescr appDescr = new AppDescr();

            appDescr.objectId = hashtable.Get("objectId", string.Empty);
            appDescr.app_index = hashtable.Get("app_index", 0);
            appDescr.app_name = hashtable.Get("app_name", string.Empty);
            appDescr.package_name = hashtable.Get("package_name", string.Empty);
            appDescr.app_url = hashtable.Get("app_url", string.Empty);
            appDescr.install_bonus = hashtable.Get("install_bonus", 0);
            appDescr.normal_url = hashtable.Get("normal_url", string.Empty);
            appDescr.hover_url = hashtable.Get("hover_url", string.Empty);
            appDescr.normal_fileName = hashtable.Get("normal_fileName", string.Empty);
            appDescr.hover_fileName = hashtable.Get("hover_fileName", string.Empty);

            appList.Add(appDescr);
        }

        return appList;
    }

    IEnumerator LoadFromParse()
    {
        if (isReceiving) yield break;
        isReceiving = true;

        if (!Singleton<iOSBinding>.instance.hasInternetConnection()) yield return null;

        // Up to 1000 rows are fetched in a single query.
        var query = Parse.ParseObject.GetQuery("AdvPagesList").Limit(1000);
        Task<IEnumerable<Parse.ParseObject>> queryTask = query.FindAsync();

        while (!queryTask.IsCompleted) yield return null;

        // On cancel or failure the in-memory list and the cache file stay as they were, and no
        // images are downloaded.
        if (queryTask.IsCanceled || queryTask.IsFaulted)
        {
            isReceiving = false;
            yield break;
        }

        IEnumerable<Parse.ParseObject> parsedAppList = queryTask.Result;
        ArrayList newAppList = new ArrayList();

        foreach (Parse.ParseObject app in parsedAppList)
        {
            AppDescr newAppDescr = new AppDescr();

            newAppDescr.objectId = app.ObjectId;
            newAppDescr.app_index = app.Get<int>("app_index");
            newAppDescr.app_name = app.Get<string>("app_name");
            newAppDescr.package_name = app.Get<string>("package_name");
            newAppDescr.app_url = app.Get<string>("app_url");
            newAppDescr.normal_url = app.Get<string>("normal_url");
            newAppDescr.hover_url = app.Get<string>("hover_url");

            // Local image paths keep only the file name from the URL, so two URLs ending in the
            // same name share one file.
            string parentFolder = Singleton<iOSBinding>.instance.GetCachesDirectory() + "/appAdvPages/";
            newAppDescr.normal_fileName = parentFolder + Path.GetFileName(newAppDescr.normal_url);
            newAppDescr.hover_fileName = parentFolder + Path.GetFileName(newAppDescr.hover_url);

            newAppList.Add(newAppDescr);

            // Ids already in the lookup are skipped, so cached entries keep their data. Installed
            // apps are still written to the cache file but are not added here.
            if (!appDic.ContainsKey(newAppDescr.objectId) && !CustomFunctions.IsAppInstalled(newAppDescr.package_name) && !Singleton<BookStorePrefs>.instance.HasKey("installed_" + newAppDescr.package_name))
            {
                appDic.Add(newAppDescr.objectId, newAppDescr);

                if (currentApp == null)
                {
                    currentApp = newAppDescr;
                }
            }
        }

        newAppList.Sort(new AppDescrComparer());
        // The cache file receives the whole server list, installed apps included. Entries removed
        // on the server stay in appDic until the next Init.
        SerializeApplist(filePath, newAppList);

        isReceiving = false;

        StartCoroutine(DownloadAllPages());
    }

    private IEnumerator DownloadAllPages()
    {
        // Images are fetched one app at a time: each yield waits for that app's coroutine to
        // finish before the next one starts.
        foreach (string packageName in appDic.Keys)
        {
            yield return StartCoroutine(DownloadAndSaveImage(appDic[packageName]));
        }
    }

    private IEnumerator DownloadAndSaveImage(AppDescr app)
    {
        // Polls every frame until a connection is reported, with no timeout.
        while (!Singleton<iOSBinding>.instance.hasInternetConnection())
        {
            yield return null;
        }

        string fileSavePath = Singleton<iOSBinding>.instance.GetCachesDirectory() + "/appAdvPages/";
        if (!Directory.Exists(fileSavePath))
        {
            Directory.CreateDirectory(fileSavePath);
        }

        // Files already on disk are not downloaded again. A request with an error writes nothing,
        // so that image is tried again only on a later run.
        if (!File.Exists(app.normal_fileName))
        {
            WWW www = new WWW(app.normal_url);
            while (!www.isDone)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(www.error))
            {
                File.WriteAllBytes(app.normal_fileName, www.bytes);
            }
        }

        if (!File.Exists(app.hover_fileName))
        {
            WWW www = new WWW(app.hover_url);
            while (!www.isDone)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(www.error))
            {
                File.WriteAllBytes(app.hover_fileName, www.bytes);
            }
        }
    }
}
