/*
 * Gathers the AnimationComponents on a game object into a caller-supplied list and sets each one
 * to manual start with no stop action, leaving their playback to the controller.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class AnimationControllerBase : MonoBehaviour
    {
        public void FindComponents(GameObject obj, List<AnimationComponent> componentsOut)
        {
            if (obj)
            {
                obj.GetComponents(componentsOut);
            }

            foreach (AnimationComponent component in componentsOut)
            {
                component.startType = AnimationComponent.StartType.Manual;
                component.stopAction = AnimationComponent.StopActionType.None;
            }
        }
    }
}
