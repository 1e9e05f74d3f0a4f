/*
 * Loops the assigned movie texture for as long as this component exists and stops it when the
 * component is destroyed.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class MainMenuVideoPlayController : MonoBehaviour
    {
        public MovieTexture movieTexture;

        // Use this for initialization
        public void Start()
        {
            movieTexture.loop = true;
            movieTexture.Play();
        }

        public void OnDestroy()
        {
            movieTexture.Stop();
        }
    }
}
