/*
 * Turns this object to face the camera each time it is about to be rendered. It looks toward the
 * camera position for perspective cameras and along the camera's forward direction for
 * orthographic ones.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class CameraFacingSpriteRenderer : MonoBehaviour
    {
        public Camera m_Camera;

        void Start()
        {
            m_Camera = Camera.main;
        }

        void OnWillRenderObject()
        {
            // position - forward * -1 equals position + forward, so the object's forward matches
            // the camera's forward.
            if (m_Camera.orthographic)
            {
                transform.LookAt(transform.position - m_Camera.transform.forward * -1, m_Camera.transform.up);
            }
            else
            {
                transform.LookAt(m_Camera.transform.position, m_Camera.transform.up);
            }
        }
    }
}
