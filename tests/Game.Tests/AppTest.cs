// What every test starts from: a fresh caches folder, the app's statics as at a process start, the
// host's scene table, and the frame loop driven by simulated time and input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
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

	// The Assets folder the app reads; a test may give it a copy with its own settings.
	protected virtual string AssetsPath()
	{
		return DataPath();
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
}
