// Stand-in for the Java class com.dorvitia.androidzip.ZipArchive (the app's unzip plug-in): extracts a zip,
// password included, through SharpZipLib. Extract runs to the end before it returns, so IsComplete is then 1.
using System;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

namespace com.dorvitia.androidzip
{
	public class ZipArchive
	{
		string archive;
		int complete;
		int percent;

		public ZipArchive(string archive)
		{
			this.archive = archive;
		}

		public void Extract(string destinationFolder, string password)
		{
			try
			{
				FastZip zip = new FastZip();
				zip.Password = string.IsNullOrEmpty(password) ? null : password;
				zip.ExtractZip(archive, destinationFolder, null);
				percent = 100;
			}
			catch (Exception e)
			{
				Debug.LogError("ZipArchive: cannot extract " + archive + ": " + e.Message);
			}
			complete = 1;
		}

		public int IsComplete()
		{
			return complete;
		}

		public int Percent()
		{
			return percent;
		}
	}
}
