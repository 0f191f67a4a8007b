/*
 * Callback signatures for page, scene, download, alert, drop and tap events; only DropEvent
 * returns a value, a Vector3.
 */
using UnityEngine;

public delegate void OnPageFlipped(string textureName);
public delegate void OnSceneOpened();
public delegate void OnLinkPress(string textureName);
public delegate void OnBookDownloadedEvent(BookDescr book);
public delegate void DownloadingCallback(BookDescr item, string status);
public delegate void AlertErrorCallback();
public delegate Vector3 DropEvent(BookObject obj, Vector3 initialPosition);
public delegate void TreeTap();
