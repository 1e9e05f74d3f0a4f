/*
 * Base asset for one tutorial objective. Subclasses override the virtual hooks to decide
 * interaction, completion from actions or polling, and whether the objective can be interrupted.
 * The base applies camera movement and zoom on activation and gives each asset a persistent GUID.
 * By default it refuses all interaction and never completes.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    using UnityEngine;

    public abstract class TutorialObjective : ScriptableObject
    {
        [Serializable]
        public class CameraParameters
        {
            [EnumFlags(typeof(CameraLockOptions))]
            public CameraLockOptions lockOptions = CameraLockOptions.None;
            public bool moveToTargetTile = false;
            public bool immediateMovement = false;
            public bool zoomToTargetLevel = false;
            /// <summary>
            /// Tile the camera moves to when moveToTargetTile is set; -1 until configured.
            /// </summary>
            public int targetTile = -1;
            [Range(0.0f, 1.0f)]
            public float targetZoomLevel = 0.2f;
        }
        
        [TextArea(3, 5)]
        public string description;
        public bool pause;
        public bool visibleInTutorialUI;
        public float indicatorDelay;
        public string guid;
        public CameraParameters camera;
        
        public virtual bool canBeInterrupted => true;
        public virtual bool pollingEnabled => false;
        public virtual bool pollEveryFrame => false;

        public virtual void OnActivated()
        {
            if (camera.moveToTargetTile)
            {
                Vector3 targetPos = World.Pos(camera.targetTile);
                LookAtMovementType type = camera.immediateMovement ? LookAtMovementType.IMMEDIATE : LookAtMovementType.ANIMATED;
                ManagerBehaviour<CameraManager>.instance.LookAt(targetPos, type, 0.5f);
            }
            
            if (camera.zoomToTargetLevel)
            {
                LockedCameraMode lockedMode = ManagerBehaviour<CameraManager>.instance.activeMode as LockedCameraMode;
                // Zoom is applied only in LockedCameraMode; any other mode logs an error and skips
                // the zoom, though the camera movement above has already happened.
                if (!lockedMode)
                {
                    Debug.LogErrorFormat("Camera mode '{0}' active while playing the tutorial.", lockedMode);
                    return;
                }

                lockedMode.normalizedZoom = camera.targetZoomLevel;
            }
        }

        public virtual void OnCompleted()
        {
        }

        /// <summary>
        /// Refusing by default means the manager blocks every object not exempt from input
        /// filtering.
        /// </summary>
        public virtual bool CanInteractWith(GameObject targetGameObject)
        {
            return false;
        }
        
        public virtual void RemoveInvalidPathTiles(IList<int> ints)
        {
        }

        public virtual bool PollObjectiveCompleted()
        {
            return false;
        }

        public virtual bool CheckCompleted(object action)
        {
            return false;
        }
        
        private void OnEnable()
        {
            // A GUID is generated only when the field is empty, so an existing one stays fixed and
            // TutorialObjectiveTarget components can keep matching it.
            if (!String.IsNullOrEmpty(guid))
            {
                return;
            }
            guid = Guid.NewGuid().ToString();
        }

        public static string GetDisplayNameForType(Type objectiveType)
        {
            TutorialObjectiveNameAttribute attribute = (TutorialObjectiveNameAttribute)ReflectionHelper.GetAttribute(objectiveType, typeof(TutorialObjectiveNameAttribute), true);
            // Falls back to the type name when the class has no TutorialObjectiveName attribute.
            return attribute == null ? objectiveType.Name : attribute.name;
        }
    }
}
