/*
 * Keeps a registry of download batches keyed by random GUID strings, so callers hold only a token
 * and never a component. CreateDownloadCollection spawns a child game object with a
 * DownloadCollection and returns its token. Callers then add items, call StartDownload with their
 * callbacks, poll progress or state, and finally destroy the batch. Every method that takes a
 * token logs an error and returns a fallback when the token is not registered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ContentDownloader : Singleton<ContentDownloader>
{
  /// <summary>
  /// Maps tokens to their collections. It is filled by CreateDownloadCollection and emptied by
  /// DestroyDownloadCollection. Init builds it, so Init has to run before any other method here.
  /// </summary>
  private Dictionary<string, DownloadCollection> collections;

  public override void Init()
  {
    collections = new Dictionary<string, DownloadCollection>();
    base.Init();
  }

  public string CreateDownloadCollection()
  {
    var token = Guid.NewGuid().ToString();
    var go = new GameObject(token);
    // Parenting the new object under this one puts every batch in the downloader's hierarchy, so
    // destroying the downloader's object takes the batches with it.
    go.gameObject.transform.parent = gameObject.transform;
    var collection = go.AddComponent<DownloadCollection>();
    collections.Add(token, collection);

    return token;
  }

  public void DestroyDownloadCollection(string collectionToken)
  {
    if (!collections.ContainsKey(collectionToken))
    {
      iOSBinding.instance.LogError("Invalid token! " + collectionToken);
      return;
    }
    var collection = collections[collectionToken];
    Destroy(collection.gameObject);
    collections.Remove(collectionToken);
  }

  public void AddItemToDownload(string collectionToken, string url, string destinationPath)
  {
    if (!collections.ContainsKey(collectionToken))
    {
      iOSBinding.instance.LogError("Invalid token! " + collectionToken);
      return;
    }
    var collection = collections[collectionToken];
    collection.AddItemToDownload(url, destinationPath);
  }

  public void StartDownload(string collectionToken, Action<float> OnProgress, Action OnFail, Action OnSuccess)
  {
    if (!collections.ContainsKey(collectionToken))
    {
      iOSBinding.instance.LogError("Invalid token! " + collectionToken);
      return;
    }

    var collection = collections[collectionToken];
    // Only a batch that has never started is launched. A second call on a running or finished
    // batch does nothing, so its callbacks are not attached twice.
    if (collection.State == DownloadState.UNKNOWN)
    {
      collection.OnProgressUpdate += OnProgress;
      collection.OnFail += OnFail;
      collection.OnSuccess += OnSuccess;
      collection.StartCoroutine(collection.downloadCoroutine);
    }
  }

  public float GetProgress(string collectionToken)
  {
    if (!collections.ContainsKey(collectionToken))
    {
      iOSBinding.instance.LogError("Invalid token! " + collectionToken);
      return 0f;
    }
    var collection = collections[collectionToken];
    return collection.Progress;
  }

  public DownloadState GetState(string collectionToken)
  {
    if (!collections.ContainsKey(collectionToken))
    {
      iOSBinding.instance.LogError("Invalid token! " + collectionToken);
      // An unknown token reports FAIL, so a poller treats a missing or already destroyed batch as
      // failed.
      return DownloadState.FAIL;
    }
    var collection = collections[collectionToken];
    return collection.State;
  }
}
