// Stand-in for Unity's ParticleSystem and ParticleRenderer (UnityEngine): play state on simulated time, no particles.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		// Unity's defaults: a 5 s cycle, particles living 5 s
		const float duration = 5f;
		const float startLifetime = 5f;
		bool playing;
		float startTime;

		public bool loop { get; set; } = true;
		public bool enableEmission { get; set; } = true;

		// A system that does not loop is alive until its last particles have died.
		public bool isPlaying
		{
			get
			{
				if (playing && !loop && Time.time - startTime >= duration + startLifetime)
				{
					playing = false;
				}
				return playing;
			}
		}

		// Like Unity, Play and Stop act on the systems below this one too.
		public void Play()
		{
			ForTree(transform, true);
		}

		public void Stop()
		{
			ForTree(transform, false);
		}

		// There are no particles to remove.
		public void Clear()
		{
		}

		static void ForTree(Transform t, bool play)
		{
			ParticleSystem ps = t.GetComponent<ParticleSystem>();
			if (ps != null)
			{
				if (play && !ps.isPlaying)
				{
					ps.startTime = Time.time;
				}
				ps.playing = play;
			}
			foreach (Transform child in t)
			{
				ForTree(child, play);
			}
		}
	}

	public class ParticleRenderer : Renderer
	{
	}
}
