/*
 * An abstract component whose subclasses must implement UpdateCamera for a given camera.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class CameraController : MonoBehaviour
    {
        public abstract void UpdateCamera(Camera targetCamera);
    }
}
