/*
 * Restores a book's cached files for the current language by extracting zip archives bundled with
 * the app. Patch starts one PatchManager per book on a GameObject that survives scene loads. Its
 * coroutine first reads the book's patch manifest into four file lists (pages, sounds, music,
 * atlas), then checks each category's files under the caches directory. The first missing file in
 * a category triggers CopyAndExtract, which copies that category's zip from the patches folder and
 * unzips it in place. After all categories are checked, the manager removes itself from the static
 * map and destroys its GameObject.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using System.Xml;

public class PatchManager : MonoBehaviour
{
    bool isPatching = false;
    private List<string> pages = new List<string>();
    private List<string> sounds = new List<string>();
    private List<string> music = new List<string>();
    private List<string> atlas = new List<string>();

    /// <summary>
    /// Folder and zip names are bookName plus a suffix, and pages use no suffix. For book "B",
    /// pages live in folder B from B.zip and sounds live in B_sounds from B_sounds.zip.
    /// </summary>
    private string pagesSuffix = string.Empty;
    private string soundsSuffix = "_sounds";
    private string musicSuffix = "_music";
    private string atlasSuffix = "_atlas";

    /// <summary>
    /// Books whose patch run is in progress. An entry is removed when its coroutine finishes.
    /// </summary>
    private static Dictionary<string, PatchManager> patchManagers = new Dictionary<string, PatchManager>();

    public static void Patch(string bookName)
    {
        // A second call for a book that is still patching does nothing. Once that run finishes, a
        // new call patches the book again.
        if (!patchManagers.ContainsKey(bookName))
        {
            GameObject patchManagerOj = new GameObject(bookName + "Patcher");
            DontDestroyOnLoad(patchManagerOj);

            PatchManager patchManager = patchManagerOj.AddComponent<PatchManager>();
            
            patchManagers.Add(bookName, patchManager);

            patchManager.StartCoroutine(patchManager.PatchCoroutine(bookName));
        }
    }

    public IEnumerator PatchCoroutine(string bookName)
    {
        // Waits for the manifest to be parsed before checking files. A missing manifest leaves
        // every list empty, and the coroutine goes straight to cleanup.
        yield return StartCoroutine(ParsePatchXml(bookName));

        string rootFolder = CustomFunctions.CombinePath( Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage);
      
        //check pages
        foreach (string pageFile in pages)
        {
            // Example: file page1.png of book B is checked at caches/<language>/B/page1.png. One
            // missing file is enough, and the break extracts each category's zip at most once per
            // run.
            string pageFilePath = CustomFunctions.CombinePath(rootFolder, bookName + pagesSuffix, pageFile);
            if (!System.IO.File.Exists(pageFilePath))
            {
                yield return StartCoroutine(CopyAndExtract(bookName, pagesSuffix));
                break;
            }
        }
        //check sounds
        foreach (string soundFile in sounds)
        {
            string soundFilePath = CustomFunctions.CombinePath(rootFolder, bookName + soundsSuffix, soundFile);
            if (!System.IO.File.Exists(soundFilePath))
            {
                yield return StartCoroutine(CopyAndExtract(bookName, soundsSuffix));
                break;
            }
        }
        //check music
        foreach (string musicFile in music)
        {
            string musicFilePath = CustomFunctions.CombinePath(rootFolder, bookName + musicSuffix, musicFile);
            if (!System.IO.File.Exists(musicFilePath))
            {
                yield return StartCoroutine(CopyAndExtract(bookName, musicSuffix));
                break;
            }
        }
        //check atlas
        foreach (string atlasFile in atlas)
        {
            string atlasFilePath = CustomFunctions.CombinePath(rootFolder, bookName + atlasSuffix, atlasFile);
            if (!System.IO.File.Exists(atlasFilePath))
            {
                yield return StartCoroutine(CopyAndExtract(bookName, atlasSuffix));
                break;
            }
        }

        //finishing
        patchManagers.Remove(bookName);
        // The entry is removed before the object is destroyed, so Patch can start a fresh manager
        // for this book afterwards.
        DestroyObject(gameObject);
    }

    /// <summary>
    /// Copies the zip into caches/&lt;language&gt;/ and unzips it to the same path minus ".zip",
    /// which is the folder PatchCoroutine checks. A zip already at the destination is reused
    /// without copying. If the source cannot be read, the coroutine ends without extracting and the
    /// caller moves on to the next category.
    /// </summary>
    private IEnumerator CopyAndExtract(string bookName, string fileSuffix)
    {
        string fileName = bookName + fileSuffix + ".zip";
        string fileDestPath = CustomFunctions.CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage, fileName);
        if (!System.IO.File.Exists(fileDestPath))
        {
            //copy and extract file
            string fileSourcePath = string.Empty;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                fileSourcePath = CustomFunctions.CombinePath(Application.dataPath + "/Raw/" , "patches", fileName);
            }
            else
            {
                fileSourcePath = CustomFunctions.CombinePath(Application.streamingAssetsPath, "patches", fileName);
            }

            if (fileSourcePath.Contains("://"))
            {
                WWW www = new WWW(fileSourcePath);
                yield return www;
                if (string.IsNullOrEmpty(www.error))
                {
                    System.IO.File.WriteAllBytes(fileDestPath, www.bytes);
                }
                else
                {
                    yield break;
                }
            }
            else if (System.IO.File.Exists(fileSourcePath))
            {
                System.IO.File.Copy(fileSourcePath, fileDestPath, true);
            }
            else
            {
                yield break;
            }
        }

        //unzip
        yield return StartCoroutine(
            Singleton<DownloadBinding>.instance.unzip_File(fileDestPath, fileDestPath.Replace(".zip",string.Empty), "ZIP_PASSWORD_PLACEHOLDER", null)
        );
        //delete zip
        System.IO.File.Delete(fileDestPath);
    }

    private IEnumerator ParsePatchXml(string bookName)
    {
        string textXml = string.Empty;
        string filePath = string.Empty;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            filePath = CustomFunctions.CombinePath(Application.dataPath + "/Raw/" , "patches", bookName + ".xml");
        }
        else
        {
            filePath = CustomFunctions.CombinePath(Application.streamingAssetsPath, "patches", bookName + ".xml");
        }

        // If the manifest is neither a scheme path nor an existing file, nothing is read and the
        // lists stay as they were.
        if (filePath.Contains("://") || System.IO.File.Exists(filePath))
        {
            if (filePath.Contains("://"))
            {
                WWW www = new WWW(filePath);
                yield return www;
                textXml = www.text;
            }
            else
            {
                StreamReader sr = new StreamReader(filePath);
                textXml = sr.ReadToEnd();
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(textXml);
            XmlNode patchNode = xmlDoc.GetElementsByTagName("patch").Item(0);
            XmlNodeList types = patchNode.ChildNodes;

            foreach (XmlNode type in types)
            {
                if (type.Name == "pages")
                {
                    foreach (XmlNode file in type.ChildNodes)
                    {
                        if (file.Name == "file")
                        {
                            pages.Add(file.InnerText);
                        }
                    }
                }
                if (type.Name == "sounds")
                {
                    foreach (XmlNode file in type.ChildNodes)
                    {
                        if (file.Name == "file")
                        {
                            sounds.Add(file.InnerText);
                        }
                    }
                }
                if (type.Name == "music")
                {
                    foreach (XmlNode file in type.ChildNodes)
                    {
                        if (file.Name == "file")
                        {
                            music.Add(file.InnerText);
                        }
                    }
                }
                if (type.Name == "atlas")
                {
                    foreach (XmlNode file in type.ChildNodes)
                    {
                        if (file.Name == "file")
                        {
                            atlas.Add(file.InnerText);
                        }
                    }
                }
            }
        }
    }

}
