/*
 * Holds inspector references to moving and building audio sources and their spatial blend
 * settings; it defines no behaviour.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class BuilderSoundControl : MonoBehaviour
    {

        public AudioSource Moving;
        public AudioSource Building;

        private float _movingVol;
        private float _buildingVol;

        public float VisibleSpatialBlend;
        public float SpatialBlendLerpSpeed;
        private float _spatialblend;
    }

}
