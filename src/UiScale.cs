/*
 * Picks one of two local scales and one of two object sets once, at Start, by comparing screen
 * height or width with a threshold. With HeightAbove and value 1080, a screen 1440 pixels high
 * applies scaleTrue, activates enabledOnTrue and deactivates enabledOnFalse.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class UiScale : MonoBehaviour
    {
        public enum ScalingCondition
        {
            HeightAbove,
            WidthAbove
        }

        public ScalingCondition condition;
        public float value;
        public Vector3 scaleFalse, scaleTrue;

        public GameObject[] enabledOnFalse, enabledOnTrue;

        public void Start()
        {
            bool conditionPassed = false;

            switch(condition)
            {
                case ScalingCondition.HeightAbove:
                    // The comparison is strict, so a screen exactly equal to value counts as
                    // false.
                    conditionPassed = Screen.height > value;
                    transform.localScale = conditionPassed ? scaleTrue : scaleFalse;
                    break;
                case ScalingCondition.WidthAbove:
                    conditionPassed = Screen.width > value;
                    transform.localScale = conditionPassed ? scaleTrue : scaleFalse;
                    break;
            }

            ToggleAll(enabledOnFalse, !conditionPassed);
            ToggleAll(enabledOnTrue, conditionPassed);
        }

        private void ToggleAll(GameObject[] gos, bool state)
        {
            foreach(GameObject go in gos)
            {
                go.SetActive(state);
            }
        }
    }
}
