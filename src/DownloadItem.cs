/*
 * Fetches one URL into a file path with a WWW request, and skips the request entirely when the
 * file already exists. The coroutine polls the request every half second and reports progress
 * through OnProgress. Fifteen seconds without any change in progress counts as a timeout. State
 * moves from UNKNOWN to INPROGRESS and ends as SUCCESS or FAIL, and the bytes are written to disk
 * only after the request finishes without error.
 */
using System.IO;
using System.Collections;
using UnityEngine;
using System;

public class DownloadItem
{
  public string url = string.Empty;
  public string destinationPath = string.Empty;
  public readonly IEnumerator downloadCoroutine;
  public int indexInCollection;
  private float progress;
  private DownloadState state = DownloadState.UNKNOWN;
  public DownloadState State { get { return state; } }
  public float Progress { get { return progress; } }

  public Action OnFail;
  public Action OnSuccess;
  public Action<DownloadItem> OnProgress;

  public DownloadItem(string url, string destinationPath, int indexInCollection)
  {
    this.url = url;
    this.destinationPath = destinationPath;
    this.indexInCollection = indexInCollection;
    // Created once per item; the owning collection starts it and waits on it.
    downloadCoroutine = Download();
  }

  IEnumerator Download()
  {
    if (File.Exists(destinationPath))
    {
      progress = 1f;
      if (OnProgress != null)
        OnProgress(this);
      if (OnSuccess != null)
        OnSuccess();
      state = DownloadState.SUCCESS;
      yield break;
    }

    state = DownloadState.INPROGRESS;
    var startTime = Time.timeSinceLevelLoad;
    var prevProgress = 0f;
    var connectionError = false;
    var www = new WWW(url);
    while (!www.isDone && www.error == null && !connectionError)
    {
      if (www.progress != prevProgress)
      {
        // Any change in progress resets the stall timer, so the 15-second limit measures time
        // since the last change, not total download time.
        startTime = Time.timeSinceLevelLoad;
      }
      if (Time.timeSinceLevelLoad > startTime + 15)
      {
        connectionError = true;
        iOSBinding.instance.Log("Connection timeout error: ");
      }
      progress = www.progress;
      prevProgress = www.progress;

      yield return new WaitForSeconds(0.5f);

      if (OnProgress != null)
        OnProgress(this);
    }

    // Reached on a request error, or on a timeout while the request is still unfinished.
    if (www.error != null || !www.isDone)
    {
      iOSBinding.instance.Log("Downloading error: " + www.error);
      if (OnFail != null)
        OnFail();
      state = DownloadState.FAIL;
      www.Dispose();
      yield break;
    }

    // Progress is forced to 1 before writing, so the collection's average counts this item as
    // complete.
    progress = 1f;
    if (OnProgress != null)
      OnProgress(this);

    var byteData = www.bytes;
    File.WriteAllBytes(destinationPath, byteData);

    if (OnSuccess != null)
      OnSuccess();
    state = DownloadState.SUCCESS;
    www.Dispose();
  }

}
