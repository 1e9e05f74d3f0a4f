/*
 * Tutorial step that completes once the player has dragged a panel far enough from where it was
 * when the step began. Activation finds the panel through a target component whose objective guid
 * matches this objective. Each poll then measures how far the panel has moved.
 */
using UnityEngine;

namespace ProjectAutomata {
    [TutorialObjectiveName("Drag Panel")]
    public class DragPanelTutorialObjective : TutorialObjective {
        public override bool pollingEnabled => true;

        private Transform _target;
        private Vector3 _initialPosition;
    
        [SerializeField]
        private float _distanceThreshold = 25f;

        public override void OnActivated() {
            base.OnActivated();

            // The first target whose objectiveGuid equals this objective's guid is used; any later
            // matches are ignored.
            var targets = GameObject.FindObjectsOfType<DragPanelTutorialObjectiveTarget>();
            foreach (var target in targets) {
                if (target.objectiveGuid != guid)
                    continue;

                _target = target.gameObject.transform;
                break;
            }

            if (!_target) {
                Debug.LogErrorFormat("No {0} object found for tutorial objective {1}.", typeof(DragPanelTutorialObjectiveTarget), guid);
                return;
            }

            _initialPosition = _target.position;
        }

        public override bool PollObjectiveCompleted() {
            // Squared lengths are compared, which avoids a square root. With the default 25, the
            // squared distance must exceed 625.
            var squaredDistance = (_target.position - _initialPosition).sqrMagnitude;
            return squaredDistance > _distanceThreshold * _distanceThreshold;
        }
    }
}
