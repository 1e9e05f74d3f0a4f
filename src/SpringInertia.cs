using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Tilts the object against its movement on a damped spring per axis, so a dragged building
    /// preview sways and settles when it stops.
    /// </summary>
    public class SpringInertia : MonoBehaviour
    {
        public Vector3 stiffness;
        public Vector3 damping;
        public float inertiaStrength;

        private Vector3 _lastPosition;
        private Vector3 _tilt;
        private Vector3 _tiltVelocity;
        private bool _started;

        private void LateUpdate()
        {
            float dt = Time.unscaledDeltaTime;
            Vector3 position = transform.position;
            Vector3 velocity = _started && dt > 0f ? (position - _lastPosition) / dt : Vector3.zero;
            _lastPosition = position;
            _started = true;
            if (dt <= 0f)
                return;

            // Moving along z tips the object around x, moving along x tips it around z.
            Vector3 push = new Vector3(velocity.z, 0f, -velocity.x) * inertiaStrength;
            _tiltVelocity += (push - Vector3.Scale(stiffness, _tilt) - Vector3.Scale(damping, _tiltVelocity)) * dt;
            Vector3 change = _tiltVelocity * dt;
            _tilt += change;
            transform.rotation = Quaternion.Euler(change) * transform.rotation;
        }
    }
}
