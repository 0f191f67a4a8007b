// Stand-in for GameKit's Tween: key/value tweens of a GK element's opacity, a transform's local
// position/scale/rotation or a plain value, stepped on simulated time by the GKTouchManager runner.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public delegate void TweenCallback();
public delegate void TweenFloatValue(float value);

public static class Tween
{
	public enum Ease { EaseInOutSine, Linear }

	internal class Job
	{
		public object target;
		public GameObject owner;
		public float time = 1f, delay;
		public Ease ease;
		public double elapsed;
		public int frame;
		public bool started, done;
		public Action begin, end;
		public Action<float> apply;
		public object oncomplete;
	}

	// Arguments: an optional target, then key/value pairs ("time" defaults to 1 s, "delay" to 0).
	static Job Make(object[] args, out Dictionary<string, object> o)
	{
		Job job = new Job();
		int i = 0;
		if (args.Length > 0 && !(args[0] is string))
		{
			job.target = args[0];
			i = 1;
		}
		o = new Dictionary<string, object>();
		for (; i + 1 < args.Length; i += 2)
			o[((string)args[i]).ToLower()] = args[i + 1];
		if (job.target is GameObject)
			job.owner = (GameObject)job.target;
		else if (job.target is Component && (Component)job.target != null)
			job.owner = ((Component)job.target).gameObject;
		job.time = Number(o, "time", 1f);
		job.delay = Number(o, "delay", 0f);
		object e;
		if (o.TryGetValue("ease", out e) || o.TryGetValue("easy", out e))
			job.ease = (Ease)e;
		o.TryGetValue("oncomplete", out job.oncomplete);
		return job;
	}

	static float Number(Dictionary<string, object> o, string key, float value)
	{
		object v;
		return o.TryGetValue(key, out v) ? Convert.ToSingle(v) : value;
	}

	static bool Flag(Dictionary<string, object> o, string key)
	{
		object v;
		return o.TryGetValue(key, out v) && (bool)v;
	}

	// A job starts at once when it has no delay, so its starting values are the current ones; it
	// is first stepped in the next frame.
	static void Add(Job job)
	{
		job.frame = Time.frameCount;
		if (job.delay <= 0f)
			Begin(job);
		GKTouchManager.Ensure().tweens.Add(job);
	}

	static void Begin(Job job)
	{
		job.started = true;
		if (job.begin != null)
			job.begin();
	}

	// A target that was given but has been destroyed since.
	static bool Gone(Job job)
	{
		Object u = job.target as Object;
		return (object)u != null && u == null;
	}

	internal static void Advance(List<Job> jobs)
	{
		foreach (Job job in jobs.ToArray())
		{
			if (job.done || job.frame == Time.frameCount)
				continue;
			if (Gone(job))
			{
				Remove(jobs, job);
				continue;
			}
			job.elapsed += Time.deltaTime;
			if (!job.started)
			{
				if (job.elapsed < job.delay - 0.0001)
					continue;
				Begin(job);
			}
			double run = job.elapsed - job.delay;
			if (run < job.time - 0.0001)
			{
				float t = (float)(run / job.time);
				job.apply(job.ease == Ease.Linear ? t : 0.5f - 0.5f * Mathf.Cos(t * Mathf.PI));
				continue;
			}
			Remove(jobs, job);
			job.apply(1f);
			if (job.end != null)
				job.end();
			if (job.oncomplete is TweenCallback)
				((TweenCallback)job.oncomplete)();
			else if (job.oncomplete is Action)
				((Action)job.oncomplete)();
		}
	}

	static void Remove(List<Job> jobs, Job job)
	{
		job.done = true;
		jobs.Remove(job);
	}

	static Transform TransformOf(object target)
	{
		if (target is Transform)
			return (Transform)target;
		if (target is GameObject)
			return ((GameObject)target).transform;
		return target is Component ? ((Component)target).transform : null;
	}

	static Vector3 ToVector3(object v)
	{
		return v is Vector2 ? (Vector3)(Vector2)v : (Vector3)v;
	}

	// The whole vector under `key`, or only the axes given as "x", "y", "z". Angles take the
	// shorter way round.
	static void VectorTo(object[] args, string key, bool angles, Func<Transform, Vector3> get, Action<Transform, Vector3> set)
	{
		Dictionary<string, object> o;
		Job job = Make(args, out o);
		Transform tr = TransformOf(job.target);
		if (tr == null)
			return;
		bool all = o.ContainsKey(key);
		Vector3 to = all ? ToVector3(o[key]) : new Vector3(Number(o, "x", 0f), Number(o, "y", 0f), Number(o, "z", 0f));
		bool x = all || o.ContainsKey("x"), y = all || o.ContainsKey("y"), z = all || o.ContainsKey("z");
		Vector3 from = Vector3.zero;
		job.begin = delegate
		{
			from = get(tr);
			if (angles)
				to = new Vector3(from.x + Turn(from.x, to.x), from.y + Turn(from.y, to.y), from.z + Turn(from.z, to.z));
		};
		job.apply = delegate(float t)
		{
			Vector3 v = get(tr);
			if (x) v.x = from.x + (to.x - from.x) * t;
			if (y) v.y = from.y + (to.y - from.y) * t;
			if (z) v.z = from.z + (to.z - from.z) * t;
			set(tr, v);
		};
		Add(job);
	}

	static float Turn(float from, float to)
	{
		float d = (to - from) % 360f;
		return d > 180f ? d - 360f : (d < -180f ? d + 360f : d);
	}

	public static void MoveTo(params object[] args)
	{
		VectorTo(args, "position", false, delegate(Transform t) { return t.localPosition; }, delegate(Transform t, Vector3 v) { t.localPosition = v; });
	}

	public static void ScaleTo(params object[] args)
	{
		VectorTo(args, "scale", false, delegate(Transform t) { return t.localScale; }, delegate(Transform t, Vector3 v) { t.localScale = v; });
	}

	public static void RotateTo(params object[] args)
	{
		VectorTo(args, "rotation", true, delegate(Transform t) { return t.localEulerAngles; }, delegate(Transform t, Vector3 v) { t.localEulerAngles = v; });
	}

	// Fades the target's GKBase (with "recursively", every GKBase below it too) to "to". With
	// "activate" the object is switched on when fading in and off when it has faded out.
	public static void OpacityTo(params object[] args)
	{
		Dictionary<string, object> o;
		Job job = Make(args, out o);
		GameObject go = job.owner;
		if (go == null)
			return;
		List<GKBase> list = new List<GKBase>();
		if (job.target is GKBase)
			list.Add((GKBase)job.target);
		Collect(go.transform, list, Flag(o, "recursively"), list.Count == 0);
		float to = Number(o, "to", 1f);
		bool activate = Flag(o, "activate");
		float[] from = new float[list.Count];
		job.begin = delegate
		{
			if (activate && to > 0f)
				go.SetActive(true);
			for (int i = 0; i < list.Count; i++)
				from[i] = list[i] != null ? list[i].opacity : 0f;
		};
		job.apply = delegate(float t)
		{
			for (int i = 0; i < list.Count; i++)
				if (list[i] != null)
					list[i].opacity = from[i] + (to - from[i]) * t;
		};
		job.end = delegate
		{
			if (activate && to <= 0f && go != null)
				go.SetActive(false);
		};
		Add(job);
	}

	static void Collect(Transform t, List<GKBase> list, bool deep, bool self)
	{
		GKBase gk = self ? t.GetComponent<GKBase>() : null;
		if (gk != null)
			list.Add(gk);
		if (deep)
			for (int i = 0; i < t.childCount; i++)
				Collect(t.GetChild(i), list, true, true);
	}

	// Runs "onupdate" (TweenFloatValue) with each value from "from" to "to"; the target is optional.
	public static void ValueTo(params object[] args)
	{
		Dictionary<string, object> o;
		Job job = Make(args, out o);
		float from = Number(o, "from", 0f), to = Number(o, "to", 0f);
		object update;
		o.TryGetValue("onupdate", out update);
		job.apply = delegate(float t)
		{
			if (update is TweenFloatValue)
				((TweenFloatValue)update)(from + (to - from) * t);
		};
		Add(job);
	}

	// Cancels every job on the target or on its GameObject, without their callbacks.
	public static void Stop(Object target)
	{
		if ((object)target == null)
			return;
		GameObject go = target is GameObject ? (GameObject)target : (target is Component && target != null ? ((Component)target).gameObject : null);
		List<Job> jobs = GKTouchManager.Ensure().tweens;
		foreach (Job job in jobs.ToArray())
			if (job.target == (object)target || (go != null && job.owner == go))
				Remove(jobs, job);
	}

	public static void StopAll()
	{
		List<Job> jobs = GKTouchManager.Ensure().tweens;
		foreach (Job job in jobs.ToArray())
			Remove(jobs, job);
	}
}
