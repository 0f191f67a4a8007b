/*
 * Unpacks an archive through an Android Java object, as a coroutine that reports percent progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ZipArchive
{
	public void CreateArchive(string fullpath, string password, List<string> files)
	{
		try
		{
		}
		catch (System.Exception e)
		{
			Console.Error.WriteLine("exception: " + e);
		}

	}

	public void Unarchive(string archive, string destinationFolder, string password = "")
	{
		
		
	}
	
	/// <summary>
	/// Starts extraction, then polls IsComplete once per frame and passes Percent to progress each
	/// time. It reports once more after completion so the caller sees the final value, and the Java
	/// object is disposed afterwards.
	/// </summary>
	public IEnumerator Extract(string archive, string destinationFolder, string password = "", Action<int> progress = null)
	{
		using (AndroidJavaObject ZipObj = new AndroidJavaObject("com.dorvitia.androidzip.ZipArchive", archive))
		{
			ZipObj.Call("Extract", destinationFolder, password);
			while(ZipObj.Call<int>("IsComplete") == 0) {
				if(progress != null) {
					progress(ZipObj.Call<int>("Percent"));
				}
				yield return null;
			}
			
			if(progress != null) {
				progress(ZipObj.Call<int>("Percent"));
			}
		}
	}
}
