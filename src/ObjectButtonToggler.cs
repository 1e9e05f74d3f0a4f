/*
 * Each frame the configured input button is pressed, flips a game object's active state and a
 * component's enabled state. The press is ignored when ignoreInputFields is off and
 * Utils.IsInputtingTextToUI reports true. Either target may be unset, and each one is toggled
 * independently.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ObjectButtonToggler : MonoBehaviour
    {
        /************************************** Public members *************************************/

        public bool ignoreInputFields = false;

        public GameObject gameObjectTarget;
        public Behaviour componentTarget;
        public InputButton button;

        /*********************************** MonoBehaviour members *********************************/

        void Update()
        {
            if (InputManager.GetButtonDown(button))
            {
                if (ignoreInputFields || !Utils.IsInputtingTextToUI())
                {
                    if (gameObjectTarget)
                    {
                        // Uses activeSelf, so the toggle still flips under an inactive parent.
                        gameObjectTarget.SetActive(!gameObjectTarget.activeSelf);
                    }

                    if (componentTarget)
                    {
                        componentTarget.enabled = !componentTarget.enabled;
                    }
                }
            }
        }
    }
}
