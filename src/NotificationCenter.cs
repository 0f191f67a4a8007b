using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Observers register for a notification name; posting it calls the method of that name, with no
/// parameters, on each observer's object (SendMessage). Destroyed observers are dropped.
/// </summary>
public class NotificationCenter : Singleton<NotificationCenter>
{
	private Dictionary<string, List<Component>> observers = new Dictionary<string, List<Component>>();

	public void AddObserver(Component observer, string name)
	{
		List<Component> list;
		if (!observers.TryGetValue(name, out list))
		{
			list = new List<Component>();
			observers[name] = list;
		}
		if (!list.Contains(observer))
			list.Add(observer);
	}

	public void RemoveObserver(Component observer, string name)
	{
		List<Component> list;
		if (observers.TryGetValue(name, out list))
			list.Remove(observer);
	}

	public void PostNotification(Component sender, string name)
	{
		PostNotification(new Notification(sender, name));
	}

	void PostNotification(Notification notification)
	{
		List<Component> list;
		if (!observers.TryGetValue(notification.name, out list))
			return;
		// A copy, since an observer may add or remove observers while it handles the notification.
		foreach (Component observer in list.ToArray())
		{
			if (observer == null)
				list.Remove(observer);
			else
				observer.SendMessage(notification.name);
		}
	}
}
