// Stand-in for Unity's AudioClip and AudioSource (UnityEngine): clip lengths from the sound file's header, playback state on simulated time, no sound.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		// A blank clip lasts one second.
		int frequency = 44100;
		long samples = 44100;

		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
		public bool isReadyToPlay { get { return true; } }

		public AudioClip()
		{
			name = "";
		}

		// Reads the length from a WAV (RIFF) or Ogg Vorbis file; other data (e.g. MP3) keeps the blank one second.
		internal static AudioClip FromBytes(string name, byte[] d)
		{
			AudioClip c = new AudioClip();
			c.name = name ?? "";
			if (d == null || d.Length < 12)
			{
				return c;
			}
			if (Tag(d, 0, "RIFF") && Tag(d, 8, "WAVE"))
			{
				int i = 12, rate = 0, chans = 0, bits = 0;
				while (i + 8 <= d.Length)
				{
					int size = BitConverter.ToInt32(d, i + 4);
					if (Tag(d, i, "fmt ") && i + 24 <= d.Length)
					{
						chans = BitConverter.ToInt16(d, i + 10);
						rate = BitConverter.ToInt32(d, i + 12);
						bits = BitConverter.ToInt16(d, i + 22);
					}
					else if (Tag(d, i, "data") && rate > 0 && chans * bits >= 8)
					{
						c.frequency = rate;
						c.samples = Math.Min(size, d.Length - i - 8) / (chans * bits / 8);
						return c;
					}
					if (size < 0)
					{
						break;
					}
					i += 8 + size + (size & 1);
				}
			}
			else if (Tag(d, 0, "OggS"))
			{
				// rate from the Vorbis id header, sample count from the last page's granule position
				int id = IndexOf(d, "\u0001vorbis", 0);
				int last = -1;
				for (int i = d.Length - 14; i >= 0; i--)
				{
					if (Tag(d, i, "OggS"))
					{
						last = i;
						break;
					}
				}
				if (id >= 0 && id + 16 <= d.Length && last >= 0)
				{
					c.frequency = BitConverter.ToInt32(d, id + 12);
					c.samples = BitConverter.ToInt64(d, last + 6);
				}
			}
			return c;
		}

		static bool Tag(byte[] d, int at, string tag)
		{
			if (at < 0 || at + tag.Length > d.Length)
			{
				return false;
			}
			for (int i = 0; i < tag.Length; i++)
			{
				if (d[at + i] != tag[i])
				{
					return false;
				}
			}
			return true;
		}

		static int IndexOf(byte[] d, string tag, int from)
		{
			for (int i = from; i + tag.Length <= d.Length; i++)
			{
				if (Tag(d, i, tag))
				{
					return i;
				}
			}
			return -1;
		}
	}

	// Playback is a start time on the simulated clock: a clip plays for its length unless it loops.
	public class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		bool playing;
		bool paused;
		float startTime;
		float pausedAt;
		float m_Volume = 1f;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;

		// A disabled or inactive source has stopped, as it does in Unity.
		public bool isPlaying
		{
			get
			{
				if (!enabled || !gameObject.activeInHierarchy)
				{
					playing = paused = false;
				}
				if (playing && !loop && (m_Clip == null || Time.time - startTime >= m_Clip.length))
				{
					playing = false;
				}
				return playing;
			}
		}

		// Like Unity 4, Play after Pause goes on from where it paused.
		public void Play()
		{
			if (!enabled || !gameObject.activeInHierarchy)
			{
				Debug.LogWarning("Can not play a disabled audio source");
				return;
			}
			if (m_Clip == null)
			{
				return;
			}
			startTime = Time.time - (paused ? pausedAt : 0f);
			paused = false;
			playing = true;
		}

		public void Stop()
		{
			playing = paused = false;
		}

		public void Pause()
		{
			if (isPlaying)
			{
				pausedAt = Time.time - startTime;
				playing = false;
				paused = true;
			}
		}
	}
}
