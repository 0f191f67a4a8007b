// Stand-in for GameKit's GKMusic: plays the object's AudioSource with its own volume and loop setting.
using UnityEngine;

public class GKMusic : MonoBehaviour
{
	public bool loop;
	float volumeValue = 1f;

	public float volume
	{
		get { return volumeValue; }
		set { volumeValue = value; if (Source(false) != null) Source(false).volume = value; }
	}

	AudioSource Source(bool create)
	{
		AudioSource source = GetComponent<AudioSource>();
		if (source == null && create)
			source = gameObject.AddComponent<AudioSource>();
		return source;
	}

	public void Play()
	{
		AudioSource source = Source(true);
		source.volume = volumeValue;
		source.loop = loop;
		source.Play();
	}

	public void Stop()
	{
		if (Source(false) != null)
			Source(false).Stop();
	}
}
