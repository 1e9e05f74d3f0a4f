using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Caches the origin transform's pose once at Awake, so later moves of that transform are not
    /// seen.
    /// </summary>
    [SavegameEntityComponent]
    public class Airfield : MonoBehaviour
    {
        public Transform originPosition;

        //position and orientation of the origin point (garage + end of runway)
        [System.NonSerialized]
        public Vector3 originPos;

        [System.NonSerialized]
        public Quaternion originOrientation;

        public void Awake()
        {
            originPos = originPosition.position;
            originOrientation = originPosition.rotation;
        }
    }
}
