/*
 * Downloads a list of items one at a time inside a single coroutine and stops at the first
 * failure. Items can be added only while the state is UNKNOWN; running the coroutine switches it
 * to INPROGRESS and locks the list. Each item's progress goes into its own slot, and the slots are
 * averaged into one value pushed to OnProgressUpdate. On success the game object destroys itself
 * two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class DownloadCollection : MonoBehaviour
{
  private List<DownloadItem> collection;
  private int itemsCount;
  private float[] itemsProgress;
  private float progress;
  public float Progress { get { return progress; } }
  private DownloadState state = DownloadState.UNKNOWN;
  public DownloadState State { get { return state; } }

  public Action OnFail;
  public Action OnSuccess;
  public Action<float> OnProgressUpdate;

  public IEnumerator downloadCoroutine;

  void Awake()
  {
    collection = new List<DownloadItem>();
    // The enumerator is created once here, so the batch can run only once; ContentDownloader is
    // what starts it.
    downloadCoroutine = Download();
  }

  public void AddItemToDownload(string url, string destinationFolder)
  {
    if (state == DownloadState.UNKNOWN)
    {
      collection.Add(new DownloadItem(url, destinationFolder, itemsCount));
      itemsCount++;
    }
    else
    {
      iOSBinding.instance.LogError("AddItemToDownload: Can't add item to download, download in progress!");
    }
  }

  IEnumerator Download()
  {
    state = DownloadState.INPROGRESS;

    var index = 0;
    // Sized from itemsCount at start, and each item's indexInCollection picks its slot.
    itemsProgress = new float[itemsCount];
    while (index < itemsCount)
    {
      var item = collection[index];
      item.OnProgress += OnProgress;
      yield return StartCoroutine(item.downloadCoroutine);
      if (item.State == DownloadState.FAIL)
      {
        state = DownloadState.FAIL;
        if (OnFail != null)
          OnFail();
        yield break;
      }
      index++;
    }
    if (OnSuccess != null)
      OnSuccess();
    state = DownloadState.SUCCESS;
    DestroyObject(gameObject, 2);
  }

  void OnProgress(DownloadItem item)
  {
    itemsProgress[item.indexInCollection] = item.Progress;
    progress = GetTotalProgress();
    OnProgressUpdate(progress);
  }

  private float GetTotalProgress()
  {
    var ret = 0f;
    foreach (var process in itemsProgress)
      ret += process;
    if (itemsCount != 0)
      return ret / (float)itemsCount;
    return 0f;
  }
}
