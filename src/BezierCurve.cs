/*
 * Draws animated arcs with a LineRenderer. Each pair of points is joined by a quadratic Bezier
 * whose control point sits Height above their midpoint, sampled Samples times into _points. Once
 * the line is set, the children of ArrowParent are spread along _points, and a coroutine moves
 * them along it each frame, looping back to the start. ShowCurve and ShowMultipleCurve stop any
 * running arrow coroutine before starting a new one. HideCurve stops it and hides both the line
 * and the arrows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BezierCurve : MonoBehaviour
    {
        public LineRenderer LineRenderer;
        public GameObject ArrowParent;
        /// <summary>
        /// For each arrow, the index in _points it is heading for; kept parallel to _arrows.
        /// </summary>
        private readonly List<int> _arrowIndex = new List<int>();

        private List<Vector3> _points = new List<Vector3>();
        private readonly List<Transform> _arrows = new List<Transform>();

        public int Samples;

        public float Height = 15f;
        public float LineWidth;
        private Coroutine _currentRoutine;

        void Start()
        {
            HideCurve();
        }

        IEnumerator ArrowLoop()
        {
            while (true)
            {
                ArrowStep();
                // Yielding 0 waits one frame, so ArrowStep runs once per frame until the coroutine
                // is stopped.
                yield return 0;
            }
        }
        
        public void ShowCurve(Vector3 from, Vector3 to)
        {
            LineRenderer.enabled = true;
            if (_currentRoutine != null)
            {
                StopCoroutine(_currentRoutine);
            }

            var center = Vector3.Lerp(from, to, 0.5f);
            center += Vector3.up * Height;

            _points.Clear();
            MakePoints(from, center, to, _points);
            SetLineRenderer(_points);
            InitializeArrows();
            ArrowParent.SetActive(true);
            _currentRoutine = StartCoroutine(ArrowLoop());
        }
        
        public void ShowMultipleCurve(List<Vector3> places)
        {
            // With fewer than two places there is no segment to draw, so the curve is hidden
            // instead.
            if (places.Count <= 1)
            {
                HideCurve();
                return;
            }
            
            LineRenderer.enabled = true;
            if (_currentRoutine != null)
            {
                StopCoroutine(_currentRoutine);
            }

            _points.Clear();
            // Each segment appends its own Samples points, so the end of one segment and the start
            // of the next both appear in _points.
            for (int i = 0; i < places.Count - 1; i++)
            {
                var from = places[i];
                var to = places[i + 1];
                var center = Vector3.Lerp(from, to, 0.5f);
                center += Vector3.up * Height;
                MakePoints(from, center, to, _points);
            }

            SetLineRenderer(_points);
            InitializeArrows();
            ArrowParent.SetActive(true);
            _currentRoutine = StartCoroutine(ArrowLoop());
        }

        public void HideCurve()
        {
            if (_currentRoutine != null)
            {
                StopCoroutine(_currentRoutine);
            }

            ArrowParent.SetActive(false);
            LineRenderer.enabled = false;
        }

        void ArrowStep()
        {
            for (int i = 0; i < _arrows.Count; i++)
            {
                // An arrow within 0.1 units of its target moves on to the next point, wrapping to
                // 0 after the last.
                if (Vector3.Distance(_arrows[i].position, _points[_arrowIndex[i]]) < 0.1f)
                {
                    _arrowIndex[i] = (_arrowIndex[i] + 1) % _points.Count;
                }

                // Index 0 means the arrow has passed the end: it is snapped back to the first
                // point and aimed at the second, which restarts the loop.
                if (_arrowIndex[i] == 0)
                {
                    _arrows[i].position = _points[0];
                    _arrowIndex[i]++;
                }

                // Arrows move at 5 units per second, and their rotation eases 10% of the way
                // toward the travel direction each frame.
                _arrows[i].position = Vector3.MoveTowards(_arrows[i].position, _points[_arrowIndex[i]], 5f * Time.deltaTime);
                var direction = _points[_arrowIndex[i]] - _arrows[i].position;
                // LookRotation needs a non-zero direction, so the rotation is left unchanged when
                // the arrow sits exactly on its target.
                if (direction != Vector3.zero)
                {
                    var targetAngle = Quaternion.LookRotation(direction);
                    _arrows[i].rotation = Quaternion.Lerp(_arrows[i].rotation, targetAngle, 0.1f);
                }
            }
        }

        void MakePoints(Vector3 from, Vector3 center, Vector3 to, List<Vector3> lst)
        {
            // Samples must be at least 2; with 5 samples the step is 0.25 and t runs 0, 0.25, 0.5,
            // 0.75, 1.
            float step = 1f / (Samples - 1);

            float t = 0;
            for (int j = 0; j < Samples; j++)
            {
                var curvePoint = GetPoint(from, center, to, t);

                t += step;
                lst.Add(curvePoint);
            }
        }

        void SetLineRenderer(List<Vector3> allPoints)
        {
            if (LineRenderer != null)
            {
                LineRenderer.SetVertexCount(allPoints.Count);
                LineRenderer.SetPositions(allPoints.ToArray());
                LineRenderer.SetWidth(LineWidth, LineWidth);
            }
        }

        void InitializeArrows()
        {
            _arrowIndex.Clear();
            _arrows.Clear();

            var step = 0;
            // Arrows start evenly spaced by integer division: 30 points and 4 children give offset
            // 7 and start indices 0, 7, 14, 21. ArrowParent needs at least one child, because a
            // zero count would make this division throw.
            var offset = _points.Count / ArrowParent.transform.childCount;
            for (int i = 0; i < ArrowParent.transform.childCount; i++)
            {
                _arrows.Add(ArrowParent.transform.GetChild(i));
                _arrowIndex.Add(step);

                _arrows[i].position = _points[step];
                _arrows[i].rotation = Quaternion.LookRotation(_points[step + 1] - _arrows[i].position);

                step += offset;
                step %= _points.Count;
            }
        }

        /// <summary>
        /// Evaluates (1-t)²·p0 + 2(1-t)t·p1 + t²·p2 with t clamped to [0,1]; t = 0.5 gives 0.25·p0
        /// + 0.5·p1 + 0.25·p2.
        /// </summary>
        public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            t = Mathf.Clamp01(t);
            var omt = 1f - t;
            return omt * omt * p0 + 2f * omt * t * p1 + t * t * p2;
        }

        /// <summary>
        /// Derivative of GetPoint with respect to t; here t is not clamped.
        /// </summary>
        public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
        }

        public Vector3 GetVelocity(
            Vector3 p1,
            Vector3 p2,
            Vector3 p3,
            float t
        )
        {
            // Subtracting transform.position after TransformPoint applies the transform's rotation
            // and scale to the derivative but not its translation.
            return transform.TransformPoint(GetFirstDerivative(p1, p2, p3, t)) - transform.position;
        }
    }
}
