using System;
using System.IO;

/// <summary>
/// Reads a text file named by a path or a file:// URL. StarDustScene waits for isDone in a loop on
/// the main thread, so Download reads the file at once and the wrapper is done when it returns.
/// </summary>
public class WWWwrapper
{
	public bool isDone;
	public string error;
	public string text;

	public static WWWwrapper getWrapper()
	{
		return new WWWwrapper();
	}

	public static void destroyWrapper(WWWwrapper wrapper)
	{
		wrapper.text = null;
	}

	public void Download(string url)
	{
		isDone = false;
		error = null;
		text = null;
		try
		{
			if (url.StartsWith("file://"))
				url = url.Substring("file://".Length);
			if (url.Contains("://"))
				throw new NotSupportedException("WWWwrapper reads only files: " + url);
			text = File.ReadAllText(url);
		}
		catch (Exception e)
		{
			error = e.Message;
		}
		isDone = true;
	}
}
