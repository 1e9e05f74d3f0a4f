/*
 * Marks a scene object as the target of a click objective, matched by the objective's GUID and
 * optionally by list position or a bound value. Enabled targets register with the tutorial
 * manager's indicator system if a manager exists at that moment, and unregister when disabled.
 */
using System;
using System.Reflection;
using UI.DataBindings;
using UnityEngine;

namespace ProjectAutomata
{
    public class TutorialObjectiveTarget : MonoBehaviour
    {
        public string objectiveGuid;
        [SerializeField] private Transform _indicatorAnchor;
        public UnityEngine.Object targetObject;
        public string targetProperty;
        public int siblingIndex = -1;
        
        public Transform indicatorAnchor
        {
            get
            {
                // Falls back to this object's own transform when no anchor is assigned.
                if (_indicatorAnchor == null)
                {
                    return transform;
                }
                return _indicatorAnchor;
            }
        }
        
        public virtual bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective)
        {
            if (objectiveGuid != objective.guid)
            {
                return false;
            }
            
            // With neither a sibling index nor a target object, a GUID match is enough; the same
            // holds when the target is not inside a data-bound list element.
            if (siblingIndex < 0 && targetObject == null)
            {
                return true;
            }

            DataBindingListElement instanceParent = GetComponentInParent<DataBindingListElement>();
            if (instanceParent == null)
            {
                return true;
            }

            if (siblingIndex >= 0)
            {
                return siblingIndex == instanceParent.transform.GetSiblingIndex();
            }
            
            // Compares the target object with the list element's cached object, or with the named
            // field or property read from it.
            return targetObject == null || targetObject.Equals(ReadTargetProperty(instanceParent.cachedObject));
        }

        private object ReadTargetProperty(object obj)
        {
            if (String.IsNullOrEmpty(targetProperty))
            {
                return obj;
            }

            const BindingFlags FLAGS = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;
            // Fields are tried before properties, public or not; if neither exists, null is
            // returned.
            var field = obj.GetType().GetField(targetProperty, FLAGS);
            if (field != null)
            {
                return field.GetValue(obj);
            }

            var prop = obj.GetType().GetProperty(targetProperty, FLAGS);
            if (prop != null)
            {
                return prop.GetValue(obj, null);
            }

            return null;
        }

        private void OnEnable()
        {
            if (ManagerBehaviour<TutorialManager>.instance)
            {
                ManagerBehaviour<TutorialManager>.instance.RegisterTarget(this);
            }
        }
        private void OnDisable()
        {
            if (ManagerBehaviour<TutorialManager>.instance)
            {
                ManagerBehaviour<TutorialManager>.instance.UnregisterTarget(this);
            }
        }
    }
}
