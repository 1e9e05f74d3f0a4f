/*
 * Drives a single icon that hovers over a game object and pops in and out with a scale animation.
 * Initialize attaches a pivot child to the target, points the tracker at it and registers with the
 * ObjectIconManager; OnDestroy unregisters. The icon shows only while both its visible flag and
 * its enabled flag are set. ToggleVisibility combines the two flags and raises OnVisibilityChanged
 * so containers can relayout. Subclasses override priority and change the image.
 */
using System;
using System.Collections;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// An icon overlayed on an object which is part of the ObjectIconManager
    /// </summary>
    [Serializable]
    public class OverlayIcon : TargetedUIElement
    {
        [SerializeField]
        protected IconType _iconType;
        
        [SerializeField]
        protected SVGImage _iconBackground;
        
        [SerializeField]
        protected SVGImage _icon;

        [SerializeField] 
        protected TrackGameObject _tracker;
        
        [SerializeField]
        protected Vector3 _worldSpaceOffset;

        public SVGAsset Icon => _icon.vectorGraphics;
        
        public virtual int priority => 0;

        public Vector3 trackerOffset
        {
            get => _tracker.offset;
            set => _tracker.offset = value;
        }

        /// <summary>
        /// Set in Awake from the RectTransform's sizeDelta, which the scale animation does not
        /// change, and read by IconContainer for layout.
        /// </summary>
        public Vector2 originalSize { get; private set; }
        
        public enum IconType
        {
            Notification,
            Product,
            Settlement,
            Transport,
            VehicleQueue
        }

        protected GameObject _target  = null;

        public IconType iconType
        {
            get => _iconType;
        }

        protected bool _isVisible = false;
        protected bool _isEnabled = true;

        public override GameObject target
        {
            get { return _target; }
        }

        public override bool isVisible
        {
            get => _isVisible;
            set
            {
                // Compares against the stored flag, not the active state, so an icon whose hide is
                // still animating already counts as hidden.
                if (isVisible != value)
                {
                    ToggleVisibility(value, false);
                }
            }
        }

        public bool Enabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    // Re-applies the current visible flag, so disabling a visible icon animates it
                    // out while isVisible stays true, and re-enabling brings it back.
                    ToggleVisibility(_isVisible, false);
                }
            }
        }

        private void Awake()
        {
            originalSize = GetComponent<RectTransform>().sizeDelta; 
        }

        public override void Initialize(GameObject targetObject)
        {
            _target = targetObject;

            // The pivot is a child of the target, so it moves with it; its local position is the
            // configured offset plus the BoxCollider centre when the target has one.
            var pivot = new GameObject();
            pivot.transform.SetParent(target.transform, false);

            pivot.transform.localPosition = _worldSpaceOffset;

            BoxCollider col = target.GetComponent<BoxCollider>();

            if(col != null)
                pivot.transform.localPosition += col.center;

            _tracker.trackObject = pivot;

            ManagerBehaviour<ObjectIconManager>.instance.RegisterIcon(this, target);
        }

        /// <summary>
        /// Hides/Shows the icon; if immediate = false then play the in/out  hide animation
        /// </summary>
        public void ToggleVisibility(bool isVisible, bool immediate)
        {
            _isVisible = isVisible;
            // The icon shows only when both flags are set; for example, visible but disabled gives
            // false.
            bool newState = _isVisible && _isEnabled;
            
            if (immediate)
            {
                // Immediate path: cancels any running pop or hide and resets the scale to 1 before
                // switching the object.
                StopAllCoroutines();
                transform.localScale = Vector3.one;
                gameObject.SetActive(newState);
                OnVisibilityChanged.Invoke(newState);
            }
            else if (newState)
            {
                // Activates first, because Unity starts coroutines only on an active object, then
                // plays the pop animation.
                gameObject.SetActive(newState);
                OnVisibilityChanged.Invoke(newState);
                Popup();
            }
            else if (gameObject.activeSelf)
            {
                // A non-immediate hide of an object that is already inactive only updates the flag
                // and raises no event.
                StopAllCoroutines();
                StartCoroutine(HideRoutine());
            }
        }

        protected void Popup()
        {
            StopAllCoroutines();
            StartCoroutine(PopRoutine());
        }

        private IEnumerator PopRoutine(bool reverse = false, float offset = 0)
        {
            float t = offset;

            // The duration is easeTime times a random factor from 0.7 to 1.3; with the default 0.5
            // s a pop lasts about 0.35 to 0.65 s of unscaled time, so a changed time scale does
            // not affect it.
            float ease = easeTime * UnityEngine.Random.Range(0.7f, 1.3f);
            while (t < 1f)
            {
                t += Time.unscaledDeltaTime / ease;

                // Reverse samples the curve backwards; HideRoutine starts at offset 0.75, so the
                // scale is taken from 0.25 down towards 0.
                var val = !reverse ? t : (1f - t);
                var scale = EaseFunction(val);

                transform.localScale = Vector3.one * scale;

                yield return null;
            }
        }


        private float EaseFunction(float t)
        {
            // Oscillation around 1 whose amplitude shrinks as t grows; at t = 1 the factor 0.04 -
            // 0.04 / t is zero, so the scale ends near 1.
            return (0.04f - 0.04f / t) * Mathf.Sin(25 * t) + 1;
        }

        private IEnumerator HideRoutine()
        {
            // The object is deactivated and the event is raised only after the shrink finishes, so
            // layouts update once the icon is gone.
            yield return StartCoroutine(PopRoutine(true, 0.75f));
            
            gameObject.SetActive(false);
            OnVisibilityChanged.Invoke(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // Skipped when no manager instance exists.
            if (ManagerBehaviour<ObjectIconManager>.instance != null)
            {
                ManagerBehaviour<ObjectIconManager>.instance.UnregisterIcon(this, target);
            }
        }

        /// <summary>
        /// Base duration in seconds of the pop animation, before the random factor is applied.
        /// </summary>
        [SerializeField] private float easeTime = 0.5f;
    }
}
