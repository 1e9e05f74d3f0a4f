/*
 * Creates and destroys one TargetIndicator per registered tutorial target, keeping indicators only
 * for targets the tutorial currently lets the player interact with. Targets register themselves.
 * Update counts down a delay that decides indicator visibility each frame. The create and destroy
 * pass runs at most once per interval of unscaled time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class TargetIndicatorManager : MonoBehaviour
    {
        private readonly ICollection<TutorialObjectiveTarget> _targets = new List<TutorialObjectiveTarget>();
        private readonly IDictionary<TutorialObjectiveTarget, TargetIndicator> _indicatorsByTarget = new Dictionary<TutorialObjectiveTarget, TargetIndicator>();
        /// <summary>
        /// Reused buffer that copies the dictionary keys so entries can be removed while iterating.
        /// </summary>
        private readonly List<TutorialObjectiveTarget> _temp = new List<TutorialObjectiveTarget>();
        
        [SerializeField] private TargetIndicator _indicatorPrefab;
        private double _nextUpdateTime;
        [SerializeField] private float _updatedInterval = 0.05f;
        
        public float delay { get; set; }

        public void RegisterTarget(TutorialObjectiveTarget target)
        {
            _targets.Add(target);
        }
        
        public void UnregisterTarget(TutorialObjectiveTarget target)
        {
            _targets.Remove(target);
        }

        private void UpdateIndicators()
        {
            float time = Time.unscaledTime;
            if (time < _nextUpdateTime)
            {
                return;
            }
            _nextUpdateTime = time + _updatedInterval;
            
            // Destroyed targets fail the Unity null check and short-circuit before their
            // gameObject is read; they lose their indicators, as do targets that are no longer
            // interactable.
            _temp.AddRange(_indicatorsByTarget.Keys);
            foreach (TutorialObjectiveTarget target in _temp)
            {
                if (!target || !ManagerBehaviour<TutorialManager>.instance.CanInteractWith(target.gameObject))
                {
                    Destroy(_indicatorsByTarget[target].gameObject);
                    _indicatorsByTarget.Remove(target);
                }
            }

            _temp.Clear();
            foreach (TutorialObjectiveTarget target in _targets)
            {
                // Only targets without an indicator get one, so each target has at most one;
                // parenting with worldPositionStays false keeps the prefab's local layout.
                if (!_indicatorsByTarget.ContainsKey(target) && ManagerBehaviour<TutorialManager>.instance.CanInteractWith(target.gameObject))
                {
                    TargetIndicator indicator = Instantiate(_indicatorPrefab);
                    indicator.target = target;
                    indicator.transform.SetParent(transform, false);
                    indicator.gameObject.SetActive(true);
                    _indicatorsByTarget[target] = indicator;
                }
            }
        }
        
        private void Update()
        {
            // Countdown in unscaled time, clamped at zero; indicators stay hidden until it reaches
            // zero, e.g. a 1 s delay hides them for about a second after each objective change.
            delay = Mathf.Max(delay - Time.unscaledDeltaTime, 0);
            bool visible = Mathf.Approximately(delay, 0);
            
            foreach (var kvp in _indicatorsByTarget)
            {
                TargetIndicator indicator = kvp.Value;
                indicator.visible = visible;
            }
            UpdateIndicators();
        }
    }
}
