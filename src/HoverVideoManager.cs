/*
 * Plays a video only while the pointer hovers it. Enabling restarts the video and pauses it on its
 * first start; exiting remembers the frame and pauses; entering resumes from that frame.
 */
namespace ProjectAutomata {
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Video;

    public class HoverVideoManager : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public VideoPlayer video;

        private long lastFrame;

        private void Reset()
        {
            video = GetComponent<VideoPlayer>();
        }

        private void OnEnable()
        {
            lastFrame = 0;
            video.Stop();
            video.Play();
            video.started += OnVideoStarted;
        }

        void OnVideoStarted(VideoPlayer source)
        {
            // The handler unsubscribes itself, so only the first start after enabling pauses
            // playback, and later Play calls from hovering keep running.
            source.started -= OnVideoStarted;
            source.Pause();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            video.frame = lastFrame;
            video.Play();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            lastFrame = video.frame;
            video.Pause();
        }
    }
}
