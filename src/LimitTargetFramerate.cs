using UnityEngine;

namespace ProjectAutomata
{
  /// <summary>
  /// Use this to limit the target framerate of an application.
  /// Effectively, this script will cause the application to "sleep" after every frame for a certain amount of time.
  ///
  /// To use this, drag and drop this script onto any game object in your scene.
  /// </summary>
  public class LimitTargetFramerate : MonoBehaviour
  {
    public int fps;

    public void Awake()
    {
      // The sleep below is used on top of targetFrameRate. With fps = 30, each frame sleeps about
      // 33 ms plus the frame's own work.
      Application.targetFrameRate = fps;
    }

    void Update()
    {
      System.Threading.Thread.Sleep((int)((1.0f / fps) * 1000));
    }
  }
}
