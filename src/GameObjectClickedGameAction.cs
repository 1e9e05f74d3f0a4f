using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata {
    /// <summary>
    /// Records a click with a mouse button on an object of the world.
    /// </summary>
    public class GameObjectClickedGameAction {
        public GameObjectClickedGameAction(GameObject clickedGameObject, PointerEventData.InputButton button) {
            this.clickedGameObject = clickedGameObject;
            this.button = button;
        }

        public GameObject clickedGameObject { get; set; }
        public PointerEventData.InputButton button { get; set; }
    }
}
