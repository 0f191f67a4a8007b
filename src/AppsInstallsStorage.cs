/*
 * Persists the apps the user chose to install from the free-coins offer, each with an installed
 * flag, in a binary cache file. Init loads the file and indexes it by package name. AddToAppList
 * and SetAppAsInstalled change the shared AppDescr objects and rewrite the whole file each time.
 * Nothing is loaded when the language is "en".
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class AppsInstallsStorage : Singleton<AppsInstallsStorage>
{
    protected LanguagesManager manager;

    /// <summary>
    /// Holds the same AppDescr objects as appList, keyed by package_name so duplicates can be
    /// rejected.
    /// </summary>
    private Dictionary<string, AppDescr> appDic = new Dictionary<string, AppDescr>();
    private ArrayList appList = new ArrayList();

    private string filePath = string.Empty;

    public ArrayList AppList
    {
        get { return appList; }
    }

    public AppsInstallsStorage()
        : base()
    {
    }

    public override void Init()
    {
        base.Init();

        manager = LanguagesManager.sharedObject();

        if (manager.currentLanguage == "en") return;

        filePath = Singleton<iOSBinding>.instance.GetCachesDirectory() + "/installs.storage";

        if (File.Exists(filePath))
        {
            appList = DeSerializeAppList(filePath);
            appList.Sort(new AppDescrComparer());
        }

        foreach (AppDescr appDescr in appList)
        {
            // A package name repeated in the file makes Add throw.
            appDic.Add(appDescr.package_name, appDescr);
        }
    }

    /// <summary>
    /// Only the first entry with a matching package name is flagged, and the file is rewritten even
    /// when nothing matches.
    /// </summary>
    public void SetAppAsInstalled(AppDescr app)
    {
        foreach (AppDescr appDescr in appList)
        {
            if (appDescr.package_name == app.package_name)
            {
                appDescr.isInstalled = true;
                break;
            }
        }

        SerializeApplist(filePath, appList);
    }

    public void AddToAppList(AppDescr app)
    {
        // Null apps and package names already stored are ignored, so repeated taps add only one
        // entry.
        if (app != null && !appDic.ContainsKey(app.package_name))
        {
            appDic.Add(app.package_name, app);
            appList.Add(app);

            SerializeApplist(filePath, appList);
        }
    }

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

        foreach (Hashtable hashtable in data)
        {
            AppDescr appDescr = new AppDescr();

            appDescr.objectId = hashtable.Get("objectId", string.Empty);
            appDescr.app_index = hashtable.Get("app_index", 0);
            appDescr.app_name = hashtable.Get("app_name", string.Empty);
            appDescr.package_name = hashtable.Get("package_name", string.Empty);
            appDescr.app_url = hashtable.Get("app_url", string.Empty);
            appDescr.install_bonus = hashtable.Get("install_bonus", 0);
            // Unlike the ad-page cache, this reader restores isInstalled and does not read any
            // image paths.
            appDescr.isInstalled = hashtable.Get("isInstalled", false);

            appList.Add(appDescr);
        }

        return appList;
    }
}
