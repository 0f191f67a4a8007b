// Stand-in for Unity's WWW and WWWForm (UnityEngine): http(s) through HttpClient on a background task
// (only to this machine: any other host fails as with no network), file paths and file:// read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in fields)
				{
					if (sb.Length > 0)
						sb.Append('&');
					sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	public sealed class WWW : IDisposable
	{
		static HttpClient client;
		volatile bool done;
		byte[] result;
		string errorText;
		Task task;

		string url;

		public WWW(string url) : this(url, (byte[])null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data)
		{
		}

		WWW(string url, byte[] postData)
		{
			this.url = url;
			Uri uri;
			if (url.StartsWith("http://") || url.StartsWith("https://"))
			{
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.IsLoopback)
				{
					Finish(null, "Couldn't resolve host name");
					return;
				}
				task = Task.Run(delegate { Fetch(uri, postData); });
				return;
			}
			string path = url.StartsWith("file://") ? Uri.UnescapeDataString(url.Substring(7)) : url;
			try
			{
				Finish(File.ReadAllBytes(path), null);
			}
			catch (Exception)
			{
				Finish(null, "Couldn't open file " + path);
			}
		}

		void Fetch(Uri uri, byte[] postData)
		{
			try
			{
				if (client == null)
				{
					client = new HttpClient();
					client.Timeout = TimeSpan.FromSeconds(30);
				}
				HttpResponseMessage response;
				if (postData != null)
				{
					ByteArrayContent content = new ByteArrayContent(postData);
					content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
					response = client.PostAsync(uri, content).Result;
				}
				else
					response = client.GetAsync(uri).Result;
				byte[] body = response.Content.ReadAsByteArrayAsync().Result;
				if (response.IsSuccessStatusCode)
					Finish(body, null);
				else
					Finish(body, (int)response.StatusCode + " " + response.ReasonPhrase);
			}
			catch (Exception e)
			{
				Exception inner = e is AggregateException && e.InnerException != null ? e.InnerException : e;
				Finish(null, inner.Message);
			}
		}

		void Finish(byte[] bytes, string error)
		{
			result = bytes ?? new byte[0];
			errorText = error;
			done = true;
		}

		void WaitDone()
		{
			if (!done && task != null)
				task.Wait();
		}

		// A request takes real time: each look at it waits at most one frame (1/30 s) for the answer, so the
		// simulated clock does not run ahead of the transfer and a server that never answers meets the app's timeouts.
		public bool isDone
		{
			get
			{
				if (!done && task != null)
					task.Wait(33);
				return done;
			}
		}
		/// <summary>
		/// Only 0 or 1 in this stub, where Unity reports the fraction downloaded so far.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? errorText : null; } }

		public byte[] bytes
		{
			get
			{
				// Blocks until the transfer ends, where Unity's WWW does not wait for an
				// unfinished web download and gives an empty array.
				WaitDone();
				return result;
			}
		}

		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(8, 8);
				LoadImageIntoTexture(tex);
				return tex;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			tex.LoadImage(bytes);
		}

		/// <summary>
		/// Both flags are ignored here; Unity uses them to set up the clip.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD, bool stream)
		{
			return AudioClip.FromBytes(Path.GetFileNameWithoutExtension(url), bytes);
		}

		/// <summary>
		/// Empty here, so a running fetch goes on, where Unity's Dispose aborts the request.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
