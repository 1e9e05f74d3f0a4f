/*
 * Base for UI elements tied to a target object, raising a bool event whenever their visibility
 * changes.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    public abstract class TargetedUIElement : MonoBehaviour
    {
        public VisibilityChangedEvent OnVisibilityChanged;
        
        [System.Serializable]
        public class VisibilityChangedEvent : UnityEvent<bool> { };

        public abstract GameObject target { get; }
        
        public abstract void Initialize(GameObject target);

        public virtual bool isVisible
        {
            get => gameObject.activeSelf;
            set
            {
                // By default visibility is the object's active state; the event fires before
                // SetActive, and only on an actual change.
                if (value != gameObject.activeSelf)
                {
                    OnVisibilityChanged.Invoke(value);
                    gameObject.SetActive(value);
                }
            }
        }

        protected virtual void OnDestroy()
        {
            // Clears every listener so containers stop receiving events from a destroyed element.
            OnVisibilityChanged.RemoveAllListeners();
        }
    }
}
