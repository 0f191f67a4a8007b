// Stand-in for iTween: each tween is an iTween component on its target that runs over simulated time (Time.deltaTime) after its delay,
// with the Hash keys in any letter case; onupdate (with the current value) and oncomplete are sent by name (SendMessage) to the target
// or to the ...target object. A new tween of the same kind on an object replaces the running one (ValueTo tweens run side by side).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	/// <summary>
	/// Only five of iTween's easing curves exist here. Other iTween names, such as easeInQuad or
	/// spring, fail Enum.Parse in Launch, so the tween keeps easeOutExpo.
	/// </summary>
	public enum EaseType
	{
		easeOutCubic,
		easeInOutCirc,
		easeOutExpo,
		linear,
		easeOutBounce,
	}

	enum Kind
	{
		Move,
		Scale,
		Rotate,
		RotateBy,
		Fade,
		Value,
	}

	Kind kind;
	Hashtable args;
	EaseType ease = EaseType.easeOutExpo;
	float time, delay, elapsed;
	bool loop, isLocal, started, paused, stopped;
	Vector3 from, to;
	Vector3[] path;
	List<Material> materials = new List<Material>();
	List<float> startAlphas = new List<float>();

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hash = new Hashtable();
		// An odd count drops the last argument, and a repeated key keeps its last value. iTween
		// instead logs an error and returns null for an odd count, and throws on a repeated key.
		for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move); }
	public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale); }
	public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Rotate); }
	public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, Kind.RotateBy); }
	public static void FadeTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Fade); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value); }

	public static void Stop(GameObject target)
	{
		if (target == null) return;
		foreach (iTween tween in target.GetComponents<iTween>()) tween.Kill();
	}

	public static void Pause(GameObject target)
	{
		if (target == null) return;
		foreach (iTween tween in target.GetComponents<iTween>()) tween.paused = true;
	}

	public static void Resume(GameObject target)
	{
		if (target == null) return;
		foreach (iTween tween in target.GetComponents<iTween>()) tween.paused = false;
	}

	static void Launch(GameObject target, Hashtable raw, Kind kind)
	{
		if (target == null) return;
		Hashtable args = new Hashtable();
		foreach (DictionaryEntry e in raw) args[e.Key.ToString().ToLowerInvariant()] = e.Value;
		if (kind != Kind.Value)
		{
			foreach (iTween other in target.GetComponents<iTween>())
			{
				if (other.kind == kind) other.Kill();
			}
		}
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = args;
		tween.time = tween.Float("time", 1f);
		tween.delay = tween.Float("delay", 0f);
		tween.isLocal = args["islocal"] is bool && (bool)args["islocal"];
		// Only "loop" repeats here. "pingPong", which iTween plays back and forth, runs once and
		// then completes.
		tween.loop = "loop".Equals(Convert.ToString(args["looptype"]), StringComparison.OrdinalIgnoreCase);
		object ease = args["easetype"];
		if (ease is EaseType)
		{
			tween.ease = (EaseType)ease;
		}
		else if (ease is string)
		{
			try
			{
				tween.ease = (EaseType)Enum.Parse(typeof(EaseType), (string)ease, true);
			}
			catch (ArgumentException)
			{
			}
		}
	}

	void Kill()
	{
		stopped = true;
		Destroy(this);
	}

	float Float(string key, float otherwise)
	{
		return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : otherwise;
	}

	// Takes the key's Vector3 if given, then any single axes (x, y, z) over it.
	Vector3 Target(string key, Vector3 start)
	{
		Vector3 v = args[key] is Vector3 ? (Vector3)args[key] : start;
		return new Vector3(Float("x", v.x), Float("y", v.y), Float("z", v.z));
	}

	void Update()
	{
		if (stopped || paused) return;
		elapsed += Time.deltaTime;
		if (elapsed < delay) return;
		if (!started)
		{
			started = true;
			Prepare();
		}
		float t = time > 0f ? Mathf.Clamp01((elapsed - delay) / time) : 1f;
		object value = Apply(Ease(t));
		if (args.ContainsKey("onupdate")) Send("onupdate", kind == Kind.Value ? value : args["onupdateparams"]);
		if (t < 1f) return;
		if (loop)
		{
			elapsed = delay;
			return;
		}
		Kill();
		if (args.ContainsKey("oncomplete")) Send("oncomplete", args["oncompleteparams"]);
	}

	// The start values are taken when the tween starts (after its delay); speed turns the distance into a time.
	void Prepare()
	{
		Transform t = transform;
		switch (kind)
		{
		case Kind.Move:
			from = isLocal ? t.localPosition : t.position;
			to = Target("position", from);
			if (args["path"] is Vector3[] && ((Vector3[])args["path"]).Length > 0)
			{
				Vector3[] nodes = (Vector3[])args["path"];
				path = new Vector3[nodes.Length + 1];
				path[0] = from;
				nodes.CopyTo(path, 1);
			}
			break;
		case Kind.Scale:
			from = t.localScale;
			to = Target("scale", from);
			break;
		case Kind.Rotate:
			from = isLocal ? t.localEulerAngles : t.eulerAngles;
			to = Target("rotation", from);
			to = new Vector3(from.x + Turn(from.x, to.x), from.y + Turn(from.y, to.y), from.z + Turn(from.z, to.z));
			break;
		case Kind.RotateBy:
			from = t.localEulerAngles;
			to = from + Target("amount", Vector3.zero) * 360f;
			break;
		case Kind.Fade:
			Collect(gameObject, !args.ContainsKey("includechildren") || (bool)args["includechildren"]);
			to.x = Float("alpha", Float("amount", 0f));
			break;
		}
		// With a path, the time still comes from the straight distance between start and end,
		// where iTween measures the length of the path itself.
		if (args.ContainsKey("speed") && kind != Kind.Value && kind != Kind.Fade)
		{
			float speed = Float("speed", 1f);
			time = speed > 0f ? Vector3.Distance(from, to) / speed : 0f;
		}
	}

	static float Turn(float from, float to)
	{
		float d = ((to - from) % 360f + 360f) % 360f;
		return d > 180f ? d - 360f : d;
	}

	void Collect(GameObject go, bool children)
	{
		Renderer r = go.renderer;
		if (r != null && r.material != null)
		{
			materials.Add(r.material);
			startAlphas.Add(r.material.color.a);
		}
		if (!children) return;
		for (int i = 0; i < go.transform.childCount; i++) Collect(go.transform.GetChild(i).gameObject, true);
	}

	object Apply(float e)
	{
		Transform t = transform;
		switch (kind)
		{
		case Kind.Move:
			Vector3 p = path != null ? OnPath(e) : Vector3.Lerp(from, to, e);
			if (isLocal) t.localPosition = p; else t.position = p;
			return p;
		case Kind.Scale:
			t.localScale = Vector3.Lerp(from, to, e);
			return t.localScale;
		case Kind.Rotate:
			Vector3 angles = Vector3.Lerp(from, to, e);
			if (isLocal) t.localEulerAngles = angles; else t.eulerAngles = angles;
			return angles;
		case Kind.RotateBy:
			t.localEulerAngles = Vector3.Lerp(from, to, e);
			return t.localEulerAngles;
		case Kind.Fade:
			for (int i = 0; i < materials.Count; i++)
			{
				Color c = materials[i].color;
				c.a = startAlphas[i] + (to.x - startAlphas[i]) * e;
				materials[i].color = c;
			}
			return to.x;
		}
		return Value(args["from"], args["to"], e);
	}

	/// <summary>
	/// The path is followed in straight segments, each taking an equal share of the eased progress,
	/// where iTween moves along a smooth curve through the nodes. With three nodes after the start,
	/// n = 3; e = 0.5 gives s = 1.5 and i = 1, so the point is halfway between path[1] and path[2].
	/// </summary>
	Vector3 OnPath(float e)
	{
		int n = path.Length - 1;
		float s = Mathf.Clamp01(e) * n;
		int i = Mathf.Min((int)s, n - 1);
		return Vector3.Lerp(path[i], path[i + 1], s - i);
	}

	// ValueTo: floats, colours and vectors, between from and to.
	static object Value(object a, object b, float e)
	{
		if (a is Color && b is Color) return Color.Lerp((Color)a, (Color)b, e);
		if (a is Vector3 && b is Vector3) return Vector3.Lerp((Vector3)a, (Vector3)b, e);
		float f = Convert.ToSingle(a);
		return f + (Convert.ToSingle(b) - f) * e;
	}

	void Send(string key, object param)
	{
		GameObject receiver = args[key + "target"] as GameObject;
		if (receiver == null) receiver = gameObject;
		string method = Convert.ToString(args[key]);
		receiver.SendMessage(method, param, SendMessageOptions.DontRequireReceiver);
	}

	float Ease(float t)
	{
		switch (ease)
		{
		case EaseType.linear:
			return t;
		case EaseType.easeOutCubic:
			return 1f - (1f - t) * (1f - t) * (1f - t);
		case EaseType.easeInOutCirc:
			return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - (2f - 2f * t) * (2f - 2f * t)) + 1f) / 2f;
		case EaseType.easeOutBounce:
			if (t < 1f / 2.75f) return 7.5625f * t * t;
			if (t < 2f / 2.75f) return Bounce(t - 1.5f / 2.75f, 0.75f);
			if (t < 2.5f / 2.75f) return Bounce(t - 2.25f / 2.75f, 0.9375f);
			return Bounce(t - 2.625f / 2.75f, 0.984375f);
		}
		return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
	}

	static float Bounce(float t, float top)
	{
		return 7.5625f * t * t + top;
	}
}
