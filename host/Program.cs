// The example that plays the Unity player's part: starts the app at its first scene and reads commands
// (wait, tap, drag, key, show, quit) from standard input or from --script FILE. The engine prints the
// log, each scene it loads and each URL the app opens.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public static class Program
{
	public const string FirstScene = "Start";

	public static int Main(string[] args)
	{
		string scene = FirstScene;
		TextReader input = Console.In;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--scene")
				scene = args[i + 1];
			else if (args[i] == "--script")
				input = new StreamReader(args[i + 1]);
		}
		Player.Reset(null, null);
		Start(scene);
		string line;
		while ((line = input.ReadLine()) != null && !Player.quit)
		{
			if (!Execute(line))
				break;
		}
		return 0;
	}

	public static void Start(string scene)
	{
		Scenes.Register();
		Player.LoadFirstScene(scene);
	}

	// Runs one command line; false for quit.
	public static bool Execute(string line)
	{
		string[] w = line.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#"))
			return true;
		Console.WriteLine("> " + line.Trim());
		try
		{
			return Command(w);
		}
		catch (Exception e)
		{
			Console.WriteLine("bad command (" + e.Message + "): use wait SECONDS, tap NAME, drag NAME DX DY, key NAME, show, quit");
			return true;
		}
	}

	static bool Command(string[] w)
	{
		switch (w[0])
		{
			case "wait":
				Player.Run(float.Parse(w[1], CultureInfo.InvariantCulture));
				break;
			case "tap":
				if (Tap(w[1]))
					Steps(2);
				break;
			case "drag":
				if (Drag(w[1], float.Parse(w[2], CultureInfo.InvariantCulture), float.Parse(w[3], CultureInfo.InvariantCulture)))
					Steps(12);
				break;
			case "key":
				Player.Key((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
				Steps(1);
				break;
			case "show":
				Console.Write(Show());
				break;
			case "quit":
				return false;
			default:
				Console.WriteLine("unknown command: " + w[0]);
				break;
		}
		return true;
	}

	static void Steps(int frames)
	{
		for (int i = 0; i < frames; i++)
			Player.Step();
	}

	// A tap at the object's screen position, as a finger would give it.
	public static bool Tap(string name)
	{
		Vector2 p;
		if (Find(name) == null && EtceteraAndroidManager.pressAlertButton(name))
			return true; // a button of the native alert on screen
		if (!ScreenPosition(name, out p))
			return false;
		Player.Tap(p);
		return true;
	}

	// A finger put on the object, moved by dx, dy pixels over ten frames and lifted.
	public static bool Drag(string name, float dx, float dy)
	{
		Vector2 p;
		if (!ScreenPosition(name, out p))
			return false;
		Player.Touch(0, p, TouchPhase.Began);
		for (int i = 1; i <= 10; i++)
			Player.Touch(0, p + new Vector2(dx, dy) * (i / 10f), TouchPhase.Moved);
		Player.Touch(0, p + new Vector2(dx, dy), TouchPhase.Ended);
		return true;
	}

	public static GameObject Find(string name)
	{
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
		{
			if (go.name == name && go.activeInHierarchy)
				return go;
		}
		return Player.Find(name);
	}

	// Where the object (its collider's centre, else its position) is on the screen.
	public static bool ScreenPosition(string name, out Vector2 p)
	{
		p = Vector2.zero;
		GameObject go = Find(name);
		Camera cam = Camera.main;
		if (go == null || !go.activeInHierarchy || cam == null)
		{
			Console.WriteLine("no active object " + name);
			return false;
		}
		Collider c = go.GetComponent<Collider>();
		Vector3 world = c != null ? c.bounds.center : go.transform.position;
		Vector3 s = CameraFor(world).WorldToScreenPoint(world);
		p = new Vector2(s.x, s.y);
		return true;
	}

	// The camera that has the point on its screen: Camera.main, else the front-most other one (a scene
	// may draw its 3D world and its buttons with different cameras).
	static Camera CameraFor(Vector3 world)
	{
		Camera best = Camera.main;
		foreach (Camera c in Camera.allCameras)
		{
			if (OnScreen(c, world) && (best == null || !OnScreen(best, world) || (best != Camera.main && c.depth > best.depth)))
				best = c;
		}
		return best;
	}

	static bool OnScreen(Camera c, Vector3 world)
	{
		Vector3 v = c.WorldToViewportPoint(world);
		return v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f;
	}

	// What the screen shows: the active objects that draw something, with text or picture, opacity and position.
	public static string Show()
	{
		StringBuilder sb = new StringBuilder();
		foreach (GameObject root in Player.Objects())
			Show(root.transform, 0, sb);
		return sb.ToString();
	}

	// A text, or a picture with its material (the engine's blank placeholders have none), here or below;
	// or an NGUI label with text.
	static bool Draws(Transform t)
	{
		foreach (UILabel label in t.gameObject.GetComponentsInChildren<UILabel>(false))
		{
			if (label.text.Length > 0)
				return true;
		}
		foreach (GKBase gk in t.gameObject.GetComponentsInChildren<GKBase>(false))
		{
			if (DrawsItself(gk))
				return true;
		}
		foreach (Renderer r in t.gameObject.GetComponentsInChildren<Renderer>(false))
		{
			if (Pictures(r).Length > 0)
				return true;
		}
		return false;
	}

	// A GameKit text, or a GameKit picture with its material.
	static bool DrawsItself(GKBase gk)
	{
		return gk is GKText || (gk.materials != null && gk.materials.Length > 0);
	}

	// The pictures a mesh of the app's own (not a GameKit one, e.g. a book's pages) shows.
	static string Pictures(Renderer r)
	{
		string names = "";
		if (!r.enabled || r.GetComponent<GKBase>() != null || r.sharedMaterials == null)
			return names;
		foreach (Material m in r.sharedMaterials)
		{
			if (m != null && m.mainTexture != null)
				names += (names.Length > 0 ? ", " : "") + m.mainTexture.name;
		}
		return names;
	}

	static void Show(Transform t, int depth, StringBuilder sb)
	{
		if (!t.gameObject.activeInHierarchy || !Draws(t))
			return;
		sb.Append(new string(' ', depth * 2)).Append(t.name);
		UILabel ui = t.GetComponent<UILabel>();
		if (ui != null && ui.text.Length > 0)
		{
			Vector3 p = Camera.main != null ? Camera.main.WorldToScreenPoint(t.position) : Vector3.zero;
			sb.Append(" \"").Append(ui.text).Append("\" at ").Append((int)p.x).Append(',').Append((int)p.y);
		}
		Renderer mesh = t.GetComponent<Renderer>();
		string pictures = mesh != null ? Pictures(mesh) : "";
		if (pictures.Length > 0)
			sb.Append(" [").Append(pictures).Append(']');
		GKBase gk = t.GetComponent<GKBase>();
		if (gk != null && DrawsItself(gk))
		{
			GKText text = gk as GKText;
			if (text != null)
				sb.Append(" \"").Append(text.text).Append('"');
			else if (gk.materials[0] != null && gk.materials[0].mainTexture != null)
				sb.Append(" [").Append(gk.materials[0].mainTexture.name).Append(']');
			// A picture faded through its material's tint (the maze games) shows that much less.
			Renderer r = t.GetComponent<Renderer>();
			float tint = r != null && r.sharedMaterial != null && r.sharedMaterial.HasProperty("_TintColor") ? r.sharedMaterial.GetColor("_TintColor").a : 1f;
			sb.Append(" opacity ").Append((gk.opacity * tint).ToString("0.##", CultureInfo.InvariantCulture));
			if (Camera.main != null)
			{
				Vector3 s = CameraFor(t.position).WorldToScreenPoint(t.position);
				sb.Append(" at ").Append((int)s.x).Append(',').Append((int)s.y);
			}
		}
		sb.Append('\n');
		for (int i = 0; i < t.childCount; i++)
			Show(t.GetChild(i), depth + 1, sb);
	}
}
