// Stand-in for NGUI's EventDelegate: a parameterless callback kept in the lists of buttons, toggles and tweeners.
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	Callback mCallback;

	public EventDelegate()
	{
	}

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	public bool Execute()
	{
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
