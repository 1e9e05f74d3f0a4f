/*
 * Each frame, sets a UI graphic's alpha from a curve sampled at unscaled time since startup, so
 * pausing doesn't stop it; RGB is captured at Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class AnimateAlpha : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve alphaCurve;
        [SerializeField]
        private Graphic graphic;

        Color color;
        void Start()
        {
            color = graphic.color;
        }
        void Update()
        {
            color.a = alphaCurve.Evaluate(Time.unscaledTime);
            graphic.color = color;
        }
    }

}
