// Stand-in for the Unity player itself (UnityEngine): the entry the host and the tests drive. Holds the
// live objects, runs the frame loop in Unity's order on simulated time, loads scenes from the host's
// scene table, feeds input, and fills a scene's null inspector fields as Unity's deserializer would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Player
	{
		public static Action<string> onLog;

		static List<GameObject> live = new List<GameObject>();
		static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<MonoBehaviour> deferred = new List<MonoBehaviour>();
		static int deferDepth;
		internal static int assetDepth;
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<InvokeEntry> invokes = new List<InvokeEntry>();
		static List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
		static List<LoadRequest> loads = new List<LoadRequest>();
		static List<string> sceneNames = new List<string>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static Dictionary<string, Func<Object>> resources = new Dictionary<string, Func<Object>>();
		internal static Dictionary<string, Object> loadedResources = new Dictionary<string, Object>();
		static Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static double timeNow;
		internal static double realTime;
		internal static double levelLoadTime;
		internal static int frameCount;
		internal static bool inEndOfFrame;
		internal static bool quitRequested;
		internal static int loadedLevel = -1;
		internal static string dataPath;
		internal static string persistentDataPath;

		public const float FrameTime = 1f / 30f;

		class InvokeEntry
		{
			public MonoBehaviour target;
			public string method;
			public double due;
		}

		class LoadRequest
		{
			public string name;
			public bool additive;
			public AsyncOperation op;
			public int frame;
		}

		// ---- host / test entry ----

		public static void Reset(string dataPath, string persistentDataPath)
		{
			foreach (GameObject go in live.ToArray())
			{
				foreach (Component c in go.components)
					c.destroyed = true;
				go.destroyed = true;
			}
			live.Clear();
			behaviours.Clear();
			deferred.Clear();
			deferDepth = 0;
			assetDepth = 0;
			coroutines.Clear();
			invokes.Clear();
			destroys.Clear();
			loads.Clear();
			loadedResources.Clear();
			timeNow = realTime = levelLoadTime = 0;
			frameCount = 0;
			inEndOfFrame = false;
			quitRequested = false;
			loadedLevel = -1;
			Player.dataPath = dataPath ?? FindDataPath();
			Player.persistentDataPath = persistentDataPath ?? Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "unity-persistent");
			Directory.CreateDirectory(Player.persistentDataPath);
			PlayerPrefs.Clear();
			Input.Clear();
			// The seed is fixed at 0 on every reset, so runs repeat. Unity seeds its generator
			// differently at each start.
			Random.seed = 0;
			Application.ResetState();
		}

		internal static string FindDataPath()
		{
			string env = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
			if (!string.IsNullOrEmpty(env))
				return env;
			for (string dir = Directory.GetCurrentDirectory(); dir != null; dir = Path.GetDirectoryName(dir))
			{
				if (Directory.Exists(Path.Combine(dir, "Assets")))
					return Path.Combine(dir, "Assets").Replace('\\', '/');
			}
			return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
		}

		internal static void Ensure()
		{
			if (dataPath == null)
				Reset(null, null);
		}

		public static void RegisterScene(string name, Action build)
		{
			if (!scenes.ContainsKey(name))
				sceneNames.Add(name);
			scenes[name] = build;
		}

		public static void RegisterResource(string path, Func<Object> make)
		{
			resources[path] = make;
			loadedResources.Remove(path);
		}

		public static bool quit { get { return quitRequested; } }

		// Continuations the app hangs on tasks during a frame (ContinueWith on Parse's completed tasks)
		// run at once on the player's thread, not later on the thread pool, so a run does not depend
		// on how fast the thread pool is against the simulated clock.
		class FrameScheduler : TaskScheduler
		{
			protected override void QueueTask(Task task)
			{
				TryExecuteTask(task);
			}

			protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
			{
				return TryExecuteTask(task);
			}

			protected override IEnumerable<Task> GetScheduledTasks()
			{
				return new Task[0];
			}
		}

		static readonly FrameScheduler frameScheduler = new FrameScheduler();

		static void OnPlayerThread(Action body)
		{
			Task frame = new Task(body);
			frame.RunSynchronously(frameScheduler);
			if (frame.IsFaulted)
				ExceptionDispatchInfo.Capture(frame.Exception.InnerException).Throw();
		}

		public static void LoadFirstScene(string name)
		{
			OnPlayerThread(delegate { LoadFirst(name); });
		}

		static void LoadFirst(string name)
		{
			Ensure();
			if (!scenes.ContainsKey(name))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			LoadNow(name, false, false);
		}

		public static void Step()
		{
			OnPlayerThread(StepFrame);
		}

		static void StepFrame()
		{
			if (quitRequested)
				return;
			Ensure();
			frameCount++;
			timeNow += FrameTime;
			// Real time advances by the fixed frame step, the same as game time. Unity's
			// realtimeSinceStartup follows the wall clock instead.
			realTime += FrameTime;
			Input.NextFrame();
			RunStarts();
			// Physics runs once per frame with the frame step, and no FixedUpdate message is sent.
			// Unity steps physics on its own fixed timestep, possibly several times per frame, and
			// calls FixedUpdate for each step.
			Physics.Simulate(FrameTime);
			SendToStarted("Update");
			PollCoroutines(false);
			RunInvokes();
			RunStarts();
			SendToStarted("LateUpdate");
			// OnGUI is sent once per frame, with no GUI event behind it. Unity may call OnGUI
			// several times per frame, once for each GUI event.
			SendToStarted("OnGUI");
			inEndOfFrame = true;
			PollCoroutines(true);
			inEndOfFrame = false;
			RunDestroys();
			RunLoads();
			if (Application.quitPending)
				DoQuit();
		}

		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds / FrameTime);
			for (int i = 0; i < frames && !quitRequested; i++)
				Step();
		}

		public static void Touch(int fingerId, Vector2 screenPos, TouchPhase phase)
		{
			Input.Queue(0, fingerId, screenPos, phase);
		}

		public static void Tap(Vector2 screenPos)
		{
			Input.Queue(0, 0, screenPos, TouchPhase.Began);
			Input.Queue(1, 0, screenPos, TouchPhase.Ended);
		}

		public static void Key(KeyCode k)
		{
			Input.QueueKey(k);
		}

		// The device's tilt, as Input.acceleration reads it from now on.
		public static void Tilt(Vector3 acceleration)
		{
			Input.acceleration = acceleration;
		}

		// Live root objects (scene and DontDestroyOnLoad), inactive ones included.
		public static GameObject[] Objects()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in live)
			{
				if (go.transform.parent == null)
					roots.Add(go);
			}
			return roots.ToArray();
		}

		// A live object by name or by path from its root ("Root/Child"), inactive ones included.
		public static GameObject Find(string pathOrName)
		{
			string path = pathOrName.TrimStart('/');
			int slash = path.IndexOf('/');
			foreach (GameObject go in live)
			{
				if (slash < 0)
				{
					if (go.name == path)
						return go;
				}
				else if (go.transform.parent == null && go.name == path.Substring(0, slash))
				{
					Transform t = go.transform.Find(path.Substring(slash + 1));
					if (t != null)
						return t.gameObject;
				}
			}
			return null;
		}

		internal static void Log(string line)
		{
			Console.WriteLine(line);
			if (onLog != null)
				onLog(line);
		}

		// ---- registry and activation ----

		internal static void Register(GameObject go)
		{
			if (!go.isAsset)
				live.Add(go);
		}

		internal static List<GameObject> LiveObjects()
		{
			return new List<GameObject>(live);
		}

		internal static void AddBehaviour(MonoBehaviour b)
		{
			if (b.gameObject.isAsset)
				return;
			behaviours.Add(b);
			if (deferDepth > 0)
				deferred.Add(b);
		}

		internal static void Activated(MonoBehaviour b)
		{
			if (deferDepth == 0 && !b.gameObject.isAsset)
				Wake(b);
		}

		internal static void BeginDefer()
		{
			deferDepth++;
		}

		internal static void EndDefer()
		{
			if (--deferDepth > 0)
				return;
			MonoBehaviour[] list = deferred.ToArray();
			deferred.Clear();
			foreach (MonoBehaviour b in list)
				Wake(b);
		}

		static void Wake(MonoBehaviour b)
		{
			if (b.destroyed || !b.gameObject.activeInHierarchy)
				return;
			if (!b.awoken)
			{
				b.awoken = true;
				Send(b, "Awake", null, false);
			}
			if (b.enabledValue && !b.destroyed && b.gameObject.activeInHierarchy)
				Send(b, "OnEnable", null, false);
		}

		internal static void ApplyActivation(List<GameObject> subtree, List<bool> before)
		{
			for (int i = 0; i < subtree.Count; i++)
			{
				GameObject go = subtree[i];
				if (go.isAsset || go.destroyed || go.activeInHierarchy == before[i])
					continue;
				bool now = !before[i];
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b == null || b.destroyed)
						continue;
					if (now)
					{
						if (deferDepth == 0)
							Wake(b);
						else if (!deferred.Contains(b))
							deferred.Add(b);
					}
					else
					{
						if (b.awoken && b.enabledValue)
							Send(b, "OnDisable", null, false);
						StopCoroutines(b, null, null);
					}
				}
			}
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour b in behaviours.ToArray())
				{
					if (!b.started && b.awoken && !b.destroyed && b.isActiveAndEnabled)
					{
						b.started = true;
						any = true;
						Send(b, "Start", null, false);
					}
				}
				if (!any)
					return;
			}
		}

		// ---- messages ----

		// The method a message reaches: the most derived one of that name taking no parameter, or, for a
		// message that carries a value, one parameter (preferred) or none.
		static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			Dictionary<string, MethodInfo> cache;
			if (!methodCache.TryGetValue(type, out cache))
				methodCache[type] = cache = new Dictionary<string, MethodInfo>();
			string key = withArg ? name + "/1" : name;
			MethodInfo m;
			if (cache.TryGetValue(key, out m))
				return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
			{
				foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int count = candidate.GetParameters().Length;
					if (candidate.Name != name || candidate.ContainsGenericParameters || count > (withArg ? 1 : 0))
						continue;
					if (m == null || count == 1)
						m = candidate;
				}
			}
			cache[key] = m;
			return m;
		}

		// Calls a method by name on a behaviour, as Unity's messages do; null if there is none.
		internal static object Call(MonoBehaviour b, string name, object arg, bool hasArg)
		{
			bool found;
			return Call(b, name, arg, hasArg, out found);
		}

		static object Call(MonoBehaviour b, string name, object arg, bool hasArg, out bool found)
		{
			MethodInfo m = FindMethod(b.GetType(), name, hasArg);
			found = m != null;
			if (m == null)
				return null;
			object[] args = null;
			if (m.GetParameters().Length == 1)
			{
				Type pt = m.GetParameters()[0].ParameterType;
				if (arg != null && !pt.IsInstanceOfType(arg) && arg is IConvertible && pt.IsPrimitive)
					arg = Convert.ChangeType(arg, pt);
				args = new object[] { arg == null && pt.IsValueType ? Activator.CreateInstance(pt) : arg };
			}
			try
			{
				return m.Invoke(b, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		// A Unity message: calls the method if the behaviour has one; an IEnumerator result runs as a coroutine.
		internal static bool Send(MonoBehaviour b, string name, object arg, bool hasArg)
		{
			bool found;
			object result = Call(b, name, arg, hasArg, out found);
			IEnumerator routine = result as IEnumerator;
			if (routine != null && !b.destroyed)
				StartCoroutine(b, routine, null);
			return found;
		}

		// A per-frame message to every started, enabled behaviour.
		static void SendToStarted(string name)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (b.started && !b.destroyed && b.isActiveAndEnabled)
					Send(b, name, null, false);
			}
		}

		static void Broadcast(string name, object arg, bool hasArg)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (b.awoken && !b.destroyed && b.gameObject.activeInHierarchy)
					Send(b, name, arg, hasArg);
			}
		}

		// ---- coroutines and Invoke ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				return null;
			if (owner.gameObject == null || !owner.gameObject.activeInHierarchy || owner.destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine, methodName);
			coroutines.Add(c);
			c.Advance();
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			foreach (Coroutine c in coroutines)
			{
				if (c.owner == owner && (routine == null || c.routine == routine) && (methodName == null || c.methodName == methodName))
					c.done = true;
			}
		}

		internal static void CoroutineFinished(Coroutine finished)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.IsWaitingFor(finished))
					c.Advance();
			}
		}

		static void PollCoroutines(bool atEndOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
				c.Poll(atEndOfFrame);
			coroutines.RemoveAll(delegate(Coroutine c) { return c.done; });
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float time)
		{
			InvokeEntry e = new InvokeEntry();
			e.target = target;
			e.method = method;
			e.due = timeNow + time;
			invokes.Add(e);
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			invokes.RemoveAll(delegate(InvokeEntry e) { return e.target == target && (method == null || e.method == method); });
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (!invokes.Contains(e) || timeNow < e.due - 1e-5)
					continue;
				if (e.target.destroyed)
				{
					invokes.Remove(e);
					continue;
				}
				invokes.Remove(e);
				if (FindMethod(e.target.GetType(), e.method, false) == null)
					Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
				else
					Call(e.target, e.method, null, false);
			}
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object obj, double due)
		{
			destroys.Add(new KeyValuePair<Object, double>(obj, due));
		}

		static void RunDestroys()
		{
			foreach (KeyValuePair<Object, double> d in destroys.ToArray())
			{
				if (timeNow < d.Value - 1e-5)
					continue;
				destroys.Remove(d);
				if (d.Key)
					d.Key.DestroyNow();
			}
		}

		internal static void DestroyGameObject(GameObject go)
		{
			if (go.isAsset)
			{
				go.destroyed = true;
				return;
			}
			List<GameObject> subtree = new List<GameObject>();
			List<bool> before = new List<bool>();
			go.transform.CollectActive(subtree, before);
			for (int i = 0; i < subtree.Count; i++)
			{
				if (!before[i])
					continue;
				foreach (Component c in subtree[i].components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.awoken && b.enabledValue && !b.destroyed)
						Send(b, "OnDisable", null, false);
				}
			}
			foreach (GameObject g in subtree)
			{
				foreach (Component c in g.components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.awoken && !b.destroyed)
						Send(b, "OnDestroy", null, false);
				}
			}
			foreach (GameObject g in subtree)
			{
				foreach (Component c in g.components)
				{
					c.destroyed = true;
					if (c is MonoBehaviour)
						Forget((MonoBehaviour)c);
				}
				g.destroyed = true;
				live.Remove(g);
			}
			go.transform.AttachTo(null);
		}

		internal static void DestroyComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && b.awoken && !c.gameObject.isAsset)
			{
				if (b.enabledValue && c.gameObject.activeInHierarchy)
					Send(b, "OnDisable", null, false);
				Send(b, "OnDestroy", null, false);
			}
			c.destroyed = true;
			c.gameObject.components.Remove(c);
			if (b != null)
				Forget(b);
		}

		static void Forget(MonoBehaviour b)
		{
			behaviours.Remove(b);
			StopCoroutines(b, null, null);
			CancelInvoke(b, null);
		}

		// ---- scenes ----

		internal static int SceneIndex(string name)
		{
			return sceneNames.IndexOf(name);
		}

		internal static AsyncOperation RequestLoad(string name, bool additive, bool async)
		{
			AsyncOperation op = async ? new AsyncOperation() : null;
			if (!scenes.ContainsKey(name))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				if (op != null)
				{
					op.done = true;
					op.progressValue = 1f;
				}
				return op;
			}
			LoadRequest r = new LoadRequest();
			r.name = name;
			r.additive = additive;
			r.op = op;
			r.frame = frameCount;
			loads.Add(r);
			return op;
		}

		static void RunLoads()
		{
			while (loads.Count > 0)
			{
				LoadRequest r = loads[0];
				if (r.op != null)
				{
					r.op.progressValue = 0.9f;
					if (!r.op.allowSceneActivation || r.frame == frameCount)
						return;
				}
				loads.RemoveAt(0);
				LoadNow(r.name, r.additive, true);
				if (r.op != null)
				{
					r.op.progressValue = 1f;
					r.op.done = true;
				}
			}
		}

		static void LoadNow(string name, bool additive, bool sendLevelWasLoaded)
		{
			Log("Loading scene " + name);
			int index = SceneIndex(name);
			if (!additive)
			{
				foreach (GameObject go in live.ToArray())
				{
					if (go.transform.parent == null && !go.keepOnLoad && !go.destroyed)
						go.DestroyNow();
				}
				loadedLevel = index;
				levelLoadTime = timeNow;
			}
			BeginDefer();
			try
			{
				scenes[name]();
				foreach (MonoBehaviour b in deferred.ToArray())
					Deserializer.Fill(b, b.gameObject, 0, 0);
			}
			finally
			{
				EndDefer();
			}
			if (sendLevelWasLoaded)
				Broadcast("OnLevelWasLoaded", index, true);
		}

		// ---- resources ----

		internal static Object LoadRegistered(string path)
		{
			Object found;
			if (loadedResources.TryGetValue(path, out found))
				return found;
			Func<Object> make;
			if (!resources.TryGetValue(path, out make))
				return null;
			assetDepth++;
			try
			{
				found = make();
				GameObject root = found is Component ? ((Component)found).gameObject : found as GameObject;
				if (root != null)
				{
					foreach (MonoBehaviour b in root.GetComponentsInChildren<MonoBehaviour>(true))
						Deserializer.Fill(b, b.gameObject, 0, 0);
				}
			}
			finally
			{
				assetDepth--;
			}
			loadedResources[path] = found;
			return found;
		}

		internal static T MakeAsset<T>(Func<T> make)
		{
			assetDepth++;
			try
			{
				return make();
			}
			finally
			{
				assetDepth--;
			}
		}

		// ---- quit ----

		static void DoQuit()
		{
			Broadcast("OnApplicationQuit", null, false);
			// Only OnApplicationQuit is sent, and the objects stay live. On quit, Unity also tears
			// the scene down and sends OnDisable and OnDestroy.
			quitRequested = true;
		}
	}
}
