// Stand-in for NGUI's EventDelegate: a parameterless callback kept in the lists of buttons, toggles and tweeners;
// the scene form (a target behaviour and a method name) is copied with its object, as in a prefab.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	public MonoBehaviour target;
	public string methodName;
	Callback mCallback;

	public EventDelegate()
	{
	}

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		this.target = target;
		this.methodName = methodName;
	}

	public bool Execute()
	{
		if (mCallback == null && target != null)
			mCallback = (Callback)System.Delegate.CreateDelegate(typeof(Callback), target, methodName);
		if (mCallback == null) return false;
		mCallback();
		return true;
	}

	// Runs a copy of the list, so a callback may add or remove delegates (even itself) while it runs.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		EventDelegate[] copy = list.ToArray();
		for (int i = 0; i < copy.Length; i++)
		{
			if (copy[i] != null) copy[i].Execute();
		}
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		list.Clear();
		if (del != null) list.Add(del);
	}
}
