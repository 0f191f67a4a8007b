// Stand-in for Unity's Animation and AnimationClip (UnityEngine): named clips with a length; no curves are sampled.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		// A clip without curve data lasts one second.
		public float length { get { return 1f; } }

		public AnimationClip()
		{
			name = "";
		}
	}

	public sealed class Animation : Behaviour
	{
		List<string> names = new List<string>();
		List<AnimationClip> clips = new List<AnimationClip>();

		public void AddClip(AnimationClip clip, string newName)
		{
			int i = names.IndexOf(newName);
			if (i >= 0)
			{
				clips[i] = clip;
				return;
			}
			names.Add(newName);
			clips.Add(clip);
		}

		public AnimationClip GetClip(string name)
		{
			int i = names.IndexOf(name);
			return i >= 0 ? clips[i] : null;
		}

		public bool Play(string animation)
		{
			if (GetClip(animation) == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			return true;
		}
	}
}
