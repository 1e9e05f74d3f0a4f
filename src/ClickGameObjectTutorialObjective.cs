/*
 * Tutorial step that completes when the player clicks, with the configured button, an object
 * carrying a target component that accepts this objective.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata {
    [TutorialObjectiveName("Click Game Object")]
    public class ClickGameObjectTutorialObjective : TutorialObjective {
        public PointerEventData.InputButton button;
        
        /// <summary>
        /// Returns true as soon as any TutorialObjectiveTarget on the object accepts this
        /// objective; an object with no such component returns false.
        /// </summary>
        public override bool CanInteractWith(GameObject targetGameObject) {
            var targets = targetGameObject.GetComponents<TutorialObjectiveTarget>();
            foreach (var target in targets) {
                if (target.IsObjectiveTarget(this))
                    return true;
            }

            return false;
        }

        public override bool CheckCompleted(object action) {
            var clickedAction = action as GameObjectClickedGameAction;

            return clickedAction != null && clickedAction.button == button && CanInteractWith(clickedAction.clickedGameObject);
        }
    }
}
