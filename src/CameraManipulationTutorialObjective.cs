/*
 * Tutorial step that completes once the player has used one kind of camera control enough. Actions
 * that are not camera manipulations of the configured type are ignored. The rest are routed by
 * type into move, rotate or zoom checks, which record the directions seen so far in flag arrays.
 * The arrays are created on activation and dropped on completion, so progress builds up across
 * many actions within a single run.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    [TutorialObjectiveName("Camera Manipulation")]
    public class CameraManipulationTutorialObjective : TutorialObjective {
        /// <summary>
        /// The four horizontal diagonals, each of unit length, that a move must cover one by one.
        /// </summary>
        private static readonly Vector3[] DIRECTIONS_TO_CHECK = new[] {
            new Vector3(1f, 0f, 1f).normalized,
            new Vector3(-1f, 0f, 1f).normalized,
            new Vector3(1f, 0f, -1f).normalized,
            new Vector3(-1f, 0f, -1f).normalized
        };

        public CameraManipulationType manipulation;
        public bool checkKeyboard = false;
        public bool checkMouse = false;
        
        public bool anyDirection = false;

        private bool[] _move;
        private bool[] _rotate;
        private bool[] _zoom;

        public override void OnActivated() {
            base.OnActivated();

            _move = new bool[4];
            _rotate = new bool[2];
            _zoom = new bool[2];
        }

        public override void OnCompleted() {
            base.OnCompleted();

            _move = null;
            _rotate = null;
            _zoom = null;
        }

        public override bool CheckCompleted(object action) {
            var manipulationAction = action as CameraManipulatedGameAction;
            if (manipulationAction == null) {
                return false;
            }
            if (manipulation != manipulationAction.manipulation) {
                return false;
            }

            switch (manipulation) {
                case CameraManipulationType.Move:
                case CameraManipulationType.FastMove:
                case CameraManipulationType.SlowMove:
                    return CheckMoveManipulation(manipulationAction);

                case CameraManipulationType.Rotate:
                    return CheckRotateManipulation(manipulationAction);

                case CameraManipulationType.Zoom:
                    return CheckZoomManipulation(manipulationAction);

                // Manipulation types without a dedicated check complete on the first matching
                // action.
                default:
                    return true;
            }
        }

        private bool CheckMoveManipulation(CameraManipulatedGameAction action) {
            // checkKeyboard rejects mouse moves and checkMouse rejects keyboard moves; with both
            // set, no move can pass.
            if (checkKeyboard && !action.keyboard || checkMouse && action.keyboard) {
                return false;
            }
            
            var direction = action.direction;
            // Vertical movement is dropped before normalizing, so only the horizontal heading is
            // compared.
            direction.y = 0f;
            direction.Normalize();

            for (var i = 0; i < _move.Length; i++) {
                if (_move[i])
                    continue;

                // A heading counts toward a diagonal when their dot product exceeds 0.1. A move
                // straight along +x gives dots of about 0.71, -0.71, 0.71 and -0.71, so it marks
                // the first and third diagonals in one action.
                _move[i] |= Vector3.Dot(DIRECTIONS_TO_CHECK[i], direction) > 0.1f;

                // With anyDirection, the first newly marked diagonal completes the objective;
                // otherwise all four must be marked.
                if (_move[i] && anyDirection)
                    return true;
            }

            return _move.All(flag => flag);
        }

        private bool CheckRotateManipulation(CameraManipulatedGameAction action) {
            // Rotation completes once both a positive and a negative x have been seen, in either
            // order and across any number of actions; zoom below uses the same rule.
            _rotate[0] |= action.direction.x > 0;
            _rotate[1] |= action.direction.x < 0;

            return _rotate[0] && _rotate[1];
        }

        private bool CheckZoomManipulation(CameraManipulatedGameAction action) {
            _zoom[0] |= action.direction.x > 0;
            _zoom[1] |= action.direction.x < 0;

            return _zoom[0] && _zoom[1];
        }
    }
}
