// Stand-in for UnityEngine.Video (VideoPlayer) and the old MovieTexture: keep their settings and play state; no picture is made.
namespace UnityEngine
{
	public sealed class MovieTexture : Texture
	{
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}
}

namespace UnityEngine.Video
{
	public sealed class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public event EventHandler started;
		public RenderTexture targetTexture { get; set; }
		public long frame { get; set; }
		public bool isPlaying { get; private set; }
		public void Play()
		{
			bool was = isPlaying;
			isPlaying = true;
			if (!was) started?.Invoke(this);
		}
		public void Pause() => isPlaying = false;
		public void Stop() { isPlaying = false; frame = 0; }
	}
}
