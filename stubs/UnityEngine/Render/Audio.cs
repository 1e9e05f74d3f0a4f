// Stand-in for UnityEngine's audio (AudioSource, AudioClip, AudioListener) and UnityEngine.Audio's mixer snapshot: nothing is heard; a source counts as playing until its clip's length has passed.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public sealed class AudioSource : Behaviour
	{
		bool playing;
		float startedAt, oneShotEnd;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float panStereo { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;

		public float time
		{
			get => playing ? Time.unscaledTime - startedAt : 0f;
			set => startedAt = Time.unscaledTime - value;
		}
		public bool isPlaying => (playing && clip != null && (loop || time < clip.length)) || Time.unscaledTime < oneShotEnd;

		public void Play() { playing = true; startedAt = Time.unscaledTime; }
		public void Stop() { playing = false; oneShotEnd = 0f; }
		public void Pause() => playing = false;
		public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null) oneShotEnd = Mathf.Max(oneShotEnd, Time.unscaledTime + clip.length);
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerSnapshot : Object
	{
		/// <summary>
		/// Does nothing, where Unity blends the mixer toward this snapshot over timeToReach
		/// seconds.
		/// </summary>
		public void TransitionTo(float timeToReach) { }
	}
}
