// What every test starts from: a fresh caches folder, the app's statics as at a process start, the
// host's scene table, and the frame loop driven by simulated time and input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class AppTest : IDisposable
{
	protected readonly string caches = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
	protected readonly List<string> log = new List<string>();

	protected AppTest()
	{
		Directory.CreateDirectory(caches);
		Restart();
	}

	public void Dispose()
	{
		Player.Reset(AssetsPath(), caches);
		try { Directory.Delete(caches, true); } catch (IOException) { }
	}

	// The repo's Assets folder, found upwards from the test binaries or the working directory.
	public static string DataPath([System.Runtime.CompilerServices.CallerFilePath] string source = "")
	{
		foreach (string start in new string[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory(), source })
		{
			for (string dir = start; !string.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir))
			{
				if (File.Exists(Path.Combine(dir, "Game.sln")))
					return Path.Combine(dir, "Assets");
			}
		}
		return null;
	}

	// The Assets folder the app reads: a copy whose bundle server is a free loopback port that nothing
	// serves, so a server left running on the shipped port changes no outcome; a test may give its own.
	protected static readonly int bundlePort = FreePort();
	static string assets;

	protected virtual string AssetsPath()
	{
		if (assets == null)
		{
			assets = Path.Combine(Path.GetTempPath(), "game-assets-" + Guid.NewGuid().ToString("N"));
			CopyAssets(assets, bundlePort);
			AppDomain.CurrentDomain.ProcessExit += delegate { Directory.Delete(assets, true); };
		}
		return assets;
	}

	// A new process on the same caches folder: no objects, the game's statics as first loaded.
	protected void Restart()
	{
		Player.Reset(AssetsPath(), caches);
		foreach (Type t in typeof(BookLoader).Assembly.GetTypes())
		{
			if (t.IsGenericTypeDefinition)
				continue;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!f.IsLiteral && !f.IsInitOnly)
					f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
			}
			if (t.TypeInitializer != null)
			{
				// A second call of a static constructor through reflection does nothing, so it is called from IL.
				DynamicMethod rerun = new DynamicMethod("cctor", null, Type.EmptyTypes, t.Module, true);
				ILGenerator il = rerun.GetILGenerator();
				il.Emit(OpCodes.Call, t.TypeInitializer);
				il.Emit(OpCodes.Ret);
				((Action)rerun.CreateDelegate(typeof(Action)))();
			}
		}
		log.Clear();
		Player.onLog = delegate(string line) { log.Add(line); };
		Scenes.Register();
	}

	// Starts the app at its first scene, as the user does.
	protected void Start(string scene = Program.FirstScene)
	{
		Player.LoadFirstScene(scene);
	}

	protected static void Run(float seconds)
	{
		Player.Run(seconds);
	}

	// Runs frames until the condition holds, at most the given simulated time; false if it never did.
	protected static bool RunUntil(Func<bool> condition, float maxSeconds)
	{
		for (float t = 0f; t < maxSeconds; t += Player.FrameTime)
		{
			if (condition())
				return true;
			Player.Step();
		}
		return condition();
	}

	// A finger tap on the named active object, then a few frames.
	protected static void Tap(string name)
	{
		Assert.True(Program.Tap(name), "no active object " + name);
		Run(0.2f);
	}

	protected static GameObject Find(string name)
	{
		return Program.Find(name);
	}

	protected bool Logged(string text)
	{
		return log.Exists(delegate(string l) { return l.Contains(text); });
	}

	// Start-up through the first scene to the main menu of the bookstore.
	protected MainMenu StartToMainMenu()
	{
		Start();
		Assert.True(RunUntil(delegate { return MainMenu.mainMenu != null; }, 30f), "the main menu never loaded: " + string.Join("\n", log));
		Run(1f);
		return MainMenu.mainMenu;
	}

	// The picture on the main menu shelf's i-th book (1 to 4).
	protected static string ShelfCover(int i)
	{
		return Find("book" + i + "Normal").GetComponent<GKObject>().materials[0].mainTexture.name;
	}

	// The pictures of the four books the shelf shows.
	protected static string[] ShelfPage()
	{
		return new string[] { ShelfCover(1), ShelfCover(2), ShelfCover(3), ShelfCover(4) };
	}

	protected static BookStorePrefs Prefs { get { return Singleton<BookStorePrefs>.instance; } }

	protected static bool Active(string name)
	{
		GameObject go = Find(name);
		return go != null && go.activeInHierarchy;
	}

	protected static void SetCoins(int coins)
	{
		PlayerPrefs.SetInt("userCoins", coins);
		PlayerPrefs.Save();
	}

	// The suffixes of a book's four content folders (and of its four zips).
	protected static readonly string[] Parts = { "", "_sounds", "_music", "_atlas" };

	// Books whose four content folders are in caches/en, each with a file, as a finished download leaves them.
	protected void Unpacked(params string[] scenes)
	{
		foreach (string scene in scenes)
		{
			foreach (string part in Parts)
			{
				string dir = Path.Combine(caches, "en", scene + part);
				Directory.CreateDirectory(dir);
				File.WriteAllText(Path.Combine(dir, "data.bytes"), "x");
			}
		}
	}

	// The catalogue in the caches (plain, as before its first save) with elements added at the end of
	// some books (a later element wins), given as scene name, elements, scene name, elements ...
	protected void Catalogue(params string[] edits)
	{
		string xml = File.ReadAllText(Path.Combine(DataPath(), "StreamingAssets", "platfrombooks.xml"));
		for (int i = 0; i < edits.Length; i += 2)
		{
			int end = xml.IndexOf("</book>", xml.IndexOf("<sceneName>" + edits[i] + "</sceneName>"));
			xml = xml.Insert(end, edits[i + 1]);
		}
		File.WriteAllText(Path.Combine(caches, "books.xml"), xml);
	}

	// The main menu's parental gate in the "ParentControl" scene.
	protected const string ParentalGate = "ParentControl/AlertParentControl_main";
	static readonly string[] DigitWords = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };

	// The digits the gate at this path spells out in words (" four, zero, seven").
	protected static int[] GateCode(string gate)
	{
		string[] words = Find(gate).GetComponent<AlertParentControl>().gkcode.text.Split(',');
		int[] code = new int[words.Length];
		for (int i = 0; i < words.Length; i++)
			code[i] = Array.IndexOf(DigitWords, words[i].Trim());
		return code;
	}

	protected static void TapGateDigits(string gate, int[] digits)
	{
		foreach (int d in digits)
			Tap(gate + "/digit" + d);
	}

	// A password zip (ZipCrypto, as zip -P writes it, with the zippassword of Resources/constants.xml)
	// of the given entries.
	protected static byte[] Zip(string[] names, byte[][] data)
	{
		MemoryStream mem = new MemoryStream();
		using (ZipOutputStream zip = new ZipOutputStream(mem))
		{
			zip.Password = "storybooks";
			for (int i = 0; i < names.Length; i++)
			{
				zip.PutNextEntry(new ZipEntry(names[i]));
				zip.Write(data[i], 0, data[i].Length);
			}
		}
		return mem.ToArray();
	}

	// One package: a zip holding a placeholder bundle with the given text.
	protected static byte[] Package(string text)
	{
		return Zip(new string[] { "page1.unity3d" }, new byte[][] { Encoding.UTF8.GetBytes(text) });
	}

	// A copy of Assets whose platforms.xml points at the bundle server on this port; gives that platforms.xml.
	protected static string CopyAssets(string to, int port)
	{
		CopyFolder(DataPath(), to);
		string platforms = Path.Combine(to, "StreamingAssets", "platforms.xml");
		File.WriteAllText(platforms, File.ReadAllText(platforms).Replace("127.0.0.1:8000", "127.0.0.1:" + port));
		return platforms;
	}

	static void CopyFolder(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string file in Directory.GetFiles(from))
			File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
		foreach (string dir in Directory.GetDirectories(from))
			CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
	}

	protected static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	// A web server on 127.0.0.1: answer gets the name asked for and gives the body, or null for a 404.
	protected static HttpListener LoopbackServer(int port, Func<string, byte[]> answer)
	{
		HttpListener server = new HttpListener();
		server.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.Start();
		AsyncCallback next = null;
		next = delegate(IAsyncResult result)
		{
			try
			{
				HttpListenerContext c = server.EndGetContext(result);
				server.BeginGetContext(next, null);
				byte[] body = answer(c.Request.Url.AbsolutePath.TrimStart('/'));
				if (body != null)
				{
					c.Response.ContentLength64 = body.Length;
					c.Response.OutputStream.Write(body, 0, body.Length);
				}
				else
					c.Response.StatusCode = 404;
				c.Response.Close();
			}
			catch (Exception) { }
		};
		server.BeginGetContext(next, null);
		return server;
	}
}
