/*
 * Keeps an on-screen marker over a tutorial target, updating after the frame's other updates. It
 * places itself at the target's anchor in screen coordinates. Near the top or bottom edge it
 * rotates to point toward that edge or corner. The visible flag is set from outside and applied to
 * every child Graphic found at Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class TargetIndicator : MonoBehaviour
    {
        private Camera _mainCamera;
        private IEnumerable<Graphic> _graphics;
        
        /// <summary>
        /// Fraction of screen height treated as the top and bottom edge zones; the horizontal zone
        /// is derived from it.
        /// </summary>
        [SerializeField, Range(0,0.5f)] private float _edge = 0.15f;
        
        public TutorialObjectiveTarget target { get; set; }
        public bool visible { get; set; }

        private void UpdatePosition()
        {
            Transform targetTransform = target.indicatorAnchor;
            Vector2 screenPos;
            // Rect transforms are taken as already being in screen coordinates; other transforms
            // are projected through the main camera.
            if (targetTransform is RectTransform)
            {
                screenPos = targetTransform.position;
            }
            else
            {
                screenPos = RectTransformUtility.WorldToScreenPoint(_mainCamera, targetTransform.position);
            }
            transform.position = screenPos;
        }
        
        private void UpdateRotation()
        {
            RectTransform rectTransform = (RectTransform) transform;
            Vector3 positionNormalized = rectTransform.position;
            positionNormalized.x = positionNormalized.x / Screen.width;
            positionNormalized.y = positionNormalized.y / Screen.height;
            
            float yEdge = _edge;
            // Dividing by the aspect ratio gives the side bands the same pixel width as the top
            // and bottom bands; with 0.15 and 16:9 this is about 0.084.
            float xEdge = yEdge / _mainCamera.aspect;
            
            if (positionNormalized.y > yEdge && positionNormalized.y < 1 - yEdge)
            {
                transform.rotation = Quaternion.identity;
                return;
            }
            
            int signY = (int)Mathf.Sign(positionNormalized.y - 0.5f);
            int signX = 0;
            if (positionNormalized.x < xEdge || positionNormalized.x > 1 - xEdge)
            {
                signX = (int)Mathf.Sign(positionNormalized.x - 0.5f);
            }
            
            float angle = 0;
            if (signX != 0)
            {
                // Corners give diagonal angles: top-right is Atan2(1,1) = 45 minus 90, so -45;
                // bottom-left is -135 minus 90, so -225.
                angle = Mathf.Rad2Deg * Mathf.Atan2(signY, signX) - 90;
            }
            else if (signY < 0)
            {
                angle = 180;
            }

            transform.eulerAngles = new Vector3(0, 0, angle);
        }
        
        private void Awake()
        {
            _mainCamera = Camera.main;
            _graphics = GetComponentsInChildren<Graphic>();
        }

        private void LateUpdate()
        {
            if (!target)
            {
                return;
            }
            
            foreach(Graphic graphic in _graphics)
            {
                graphic.enabled = visible;
            }
            
            UpdatePosition();
            UpdateRotation();
        }
    }
}
