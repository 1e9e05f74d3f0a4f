/*
 * Tweens a RectTransform between a closed and an opened size. Open and Close set a goal of 1 or 0,
 * optionally reset progress to the opposite end, and enable the component. Update then moves a 0–1
 * progress toward the goal each frame and sizes the target through the curve.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class AnimateSize : MonoBehaviour
    {
        public RectTransform Target;

        public float TweenSpeed;

        public Vector2 ClosedSize;
        public Vector2 OpenedSize;
        public AnimationCurve Curve;
        public bool StartClosed;

        private float _currentValue;
        private float _targetValue;

        private Vector2 _diff;
        private Vector2 _change;

        private void OnEnable()
        {
            _currentValue = 1f;
            _targetValue = 1f;

            if (StartClosed)
            {
                Target.sizeDelta = ClosedSize;
                _currentValue = 0f;
                _targetValue = 0f;
            }
            else
            {
                Target.sizeDelta = OpenedSize;
            }
        }

        [ContextMenu("Open")]
        public void Open(bool forceFromStart = false)
        {
            if (forceFromStart) _currentValue = 0f;
            _targetValue = 1f;
            enabled = true;
        }
        [ContextMenu("Close")]
        public void Close(bool forceFromStart = false)
        {
            if (forceFromStart) _currentValue = 1f;
            _targetValue = 0f;
            enabled = true;
        }

        private void Update()
        {
            if (Math.Abs(_currentValue - _targetValue) < Single.Epsilon)
            {
                return;
            }

            _diff = OpenedSize - ClosedSize;

            int tweenDirection = (_targetValue >= _currentValue) ? 1 : -1;
            // Dividing scaled delta time by time scale gives real seconds, so TweenSpeed is the
            // seconds a full sweep takes: at TweenSpeed 0.5 and a 0.02 s frame the step is 0.04,
            // or 25 frames from end to end.
            float delta = Time.deltaTime / TweenSpeed / Time.timeScale;
            // At zero time scale the division gives no usable step, so a fixed step of 1/60 per
            // frame is used and TweenSpeed is ignored.
            if (Math.Abs(Time.timeScale) < Single.Epsilon)
            {
                delta = 1f / 60f;
            }

            delta *= tweenDirection;

            _currentValue = Mathf.Clamp(_currentValue + delta, 0f, 1f);

            // Size is ClosedSize plus the curve value times the difference: with closed (100,40),
            // opened (300,40) and a curve value of 0.5, the width is 200.
            _change.x = Curve.Evaluate(_currentValue) * _diff.x;
            _change.y = Curve.Evaluate(_currentValue) * _diff.y;

            Target.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ClosedSize.x + _change.x);
            Target.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ClosedSize.y + _change.y);
        }
    }
}
