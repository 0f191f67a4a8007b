// Stand-in for the Java class com.alsanix.homewidget.HeroWidgetList (Fire phone home-screen widget behind
// src/HeroWidgetPlugin.cs): the entries are written to the log.
using UnityEngine;

namespace com.alsanix.homewidget
{
	public class HeroWidgetList
	{
		public static void SetContext(object activity)
		{
		}

		public static void addListEntry(string primaryText, string secondaryText, string url, string iconUri)
		{
			Debug.Log("HeroWidget: entry " + primaryText + " | " + secondaryText);
		}

		public static void applyAllEntries(string groupName)
		{
			Debug.Log("HeroWidget: apply " + groupName);
		}
	}
}
