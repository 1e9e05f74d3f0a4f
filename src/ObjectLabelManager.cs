/*
 * Creates screen labels that track world objects and decides each frame which ones show. A saved
 * bit mask of label types selects the visible types; a button cycles it through a fixed list, and
 * SetShowMode edits it. Always-visible labels bypass the mask. Each Update drops labels whose
 * target was destroyed and applies mode changes. It then shows only labels that pass the mask and
 * a frustum test while the camera is locked or top-down, refreshing their text from the getter.
 * Outside the tutorial, labels stop blocking raycasts while any edit mode is active.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class ObjectLabelManager : ManagerBehaviour<ObjectLabelManager>, IWorldReadyListener
    {
        /// <summary>
        /// Record for one label: the tracked object, the label's TrackGameObject (whose GameObject
        /// is shown, hidden and destroyed), its text component, and the getter that supplies its
        /// text.
        /// </summary>
        class ObjectLabel
        {
            public GameObject referenceObject;
            public TrackGameObject trackObject;
            public TextMeshProUGUI text;
            public bool alwaysVisible;
            public ObjectLabelType labelType;
            public Func<GameObject, string> labelTextGetter;
        }

        /// <summary>
        /// Order the toggle button cycles through. A show mode not in this list, such as one built
        /// with SetShowMode, gives IndexOf -1, so the next press selects index 0, NONE.
        /// </summary>
        static readonly ObjectLabelType[] labelShowModes = new ObjectLabelType[]
        {
            ObjectLabelType.NONE,
            ObjectLabelType.REGION,
            ObjectLabelType.REGION | ObjectLabelType.HEADQUARTER,
            ObjectLabelType.REGION | ObjectLabelType.RESOURCE | ObjectLabelType.HEADQUARTER,
            ObjectLabelType.REGION | ObjectLabelType.BUILDING | ObjectLabelType.HEADQUARTER,
            ObjectLabelType.REGION | ObjectLabelType.HEADQUARTER | ObjectLabelType.SHOP,
            ObjectLabelType.REGION | ObjectLabelType.HEADQUARTER | ObjectLabelType.LOGISTICS,
        };

        [Header("Configuration")]
        public GameObject objectLabelPrefab;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton toggleObjectLabelsButton;

        [Header("Runtime / Initial state" ), SerializeField, SavegameSerialized]
        private ObjectLabelType showMode;

        /// <summary>
        /// Mode seen in the last frame; Update compares against it so mode changes are applied
        /// once.
        /// </summary>
        [SerializeField]
        private ObjectLabelType _lastFrame_showMode;

        LinkedList<ObjectLabel> labels;

        /// <summary>
        /// Reused buffer for the camera's six frustum planes, so no new array is allocated each
        /// frame.
        /// </summary>
        Plane[] _planes = new Plane[6];

        new public void Awake()
        {
            labels = new LinkedList<ObjectLabel>();
        }

        /// <summary>
        /// Unsubscribes under the same condition that OnWorldBecameReady uses to subscribe, and
        /// first checks that the tutorial manager still exists during teardown.
        /// </summary>
        public override void OnDestroy()
        {
            if (ManagerBehaviour<TutorialManager>.instance && !ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
            {
                foreach (EditMode editMode in EditMode.editModes)
                {
                    editMode.modeDisabled -= OnEditModeDisabled;
                    editMode.modeEnabled -= OnEditModeEnabled;
                }
            }
        }
        

        /// <summary>
        /// Labels stop blocking raycasts while an edit mode is active, and block them again when it
        /// ends.
        /// </summary>
        private void OnEditModeEnabled(EditMode editMode)
        {
            SetRaycastingForAllLabels(false);
        }

        private void OnEditModeDisabled(EditMode editMode)
        {
            SetRaycastingForAllLabels(true);
        }

        public bool IsVisible(ObjectLabelType labelType)
        {
            return (showMode & labelType) != 0;
        }

        public void SetShowMode(ObjectLabelType labelType, bool enable)
        {
            showMode = enable ? showMode | labelType : showMode & ~labelType;
        }


        /// <summary>
        /// The label starts active when alwaysVisible is set or its type is in the current mode,
        /// takes its first text from the getter, and goes to the front of the list.
        /// visibilityMaxOrthoSize is passed to the tracker's absoluteMaxOrthographicSize.
        /// </summary>
        public void CreateObjectLabel(GameObject referenceObject, Func<GameObject,string> labelTextGetter, Vector3 offset, ObjectLabelType labelType, float visibilityMaxOrthoSize = 25f, bool alwaysVisible = false, GameObject overridePrefab = null)
        {
            GameObject labelObject = Instantiate(overridePrefab == null ? objectLabelPrefab : overridePrefab, transform.position, transform.rotation);
            labelObject.hideFlags = HideFlags.DontUnloadUnusedAsset | HideFlags.DontSaveInBuild | HideFlags.DontSaveInEditor;

            labelObject.transform.SetParent(transform, false);
            labelObject.GetComponentInChildren<TrackGameObject>().offset = offset;
            labelObject.GetComponentInChildren<TrackGameObject>().trackObject = referenceObject;
            labelObject.GetComponentInChildren<TrackGameObject>().forwardClick = true;
            labelObject.GetComponentInChildren<TrackGameObject>().absoluteMaxOrthographicSize = visibilityMaxOrthoSize;
            labelObject.transform.rotation = Quaternion.identity;
            labelObject.SetActive((alwaysVisible || IsLabelVisible(labelType)));

            TextMeshProUGUI textMesh = labelObject.GetComponentInChildren<TextMeshProUGUI>();
            textMesh.text = labelTextGetter(referenceObject);
            
            // Labels created during the tutorial or while an edit mode is on start without raycast
            // blocking, matching what the edit-mode handlers would have set.
            if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive || EditMode.IsAnyEditModeCurrentlyActive())
            {
                SetRaycastingForGameObject(labelObject, false);
            }

            labels.AddFirst(new ObjectLabel
                                {
                                    labelTextGetter = labelTextGetter,
                                    referenceObject = referenceObject,
                                    trackObject = labelObject.GetComponentInChildren<TrackGameObject>(),
                                    text = textMesh,
                                    alwaysVisible = alwaysVisible,
                                    labelType = labelType
                                });
        }

        /// <summary>
        /// Every label whose referenceObject equals the argument is destroyed and unlinked, and the
        /// pooled list is returned afterwards.
        /// </summary>
        public void RemoveObjectLabels(GameObject referenceObject)
        {
            // collect first to avoid modification while enumerating
            List<ObjectLabel> removingObjects = ListPool<ObjectLabel>.Get();
            foreach (ObjectLabel l in labels)
            {
                if (l.referenceObject == referenceObject)
                {
                    removingObjects.Add(l);
                }
            }

            foreach (ObjectLabel l in removingObjects)
            {
                Destroy(l.trackObject.gameObject);
                labels.Remove(l);
            }

            ListPool<ObjectLabel>.Return(removingObjects);
        }

        /// <summary>
        /// Adds a CanvasGroup when the object lacks one, since blocksRaycasts is set through it.
        /// </summary>
        void SetRaycastingForGameObject(GameObject go, bool raycastingEnabled)
        {
            var cg = go.GetComponent<CanvasGroup>();
            if (!cg) cg = go.AddComponent<CanvasGroup>();
            cg.blocksRaycasts = raycastingEnabled;
        }

        void SetRaycastingForAllLabels(bool raycastingEnabled)
        {
            foreach (ObjectLabel l in labels)
            {
                SetRaycastingForGameObject(l.trackObject.gameObject, raycastingEnabled);
            }
        }

        bool IsLabelVisible(ObjectLabelType labelType)
        {
            return (labelType & showMode) != 0;
        }

        public void Update()
        {
            if (InputManager.GetButtonDown(toggleObjectLabelsButton))
            {
                // For example, from REGION | HEADQUARTER at index 2 a press selects index 3; from
                // the last entry the index becomes 7 and wraps to 0, NONE.
                int index = Array.IndexOf(labelShowModes, showMode) + 1;
                if (index >= labelShowModes.Length)
                    index = 0;
                
                showMode = labelShowModes[index];
            }

            // cleanup null references
            List<ObjectLabel> removingLabels = ListPool<ObjectLabel>.Get();
            foreach (ObjectLabel l in labels)
            {
                // Unity's bool conversion is false for destroyed objects, so labels whose target
                // was destroyed are collected here. The tracker is checked before Destroy because
                // it may already be gone.
                if (!l.referenceObject)
                {
                    removingLabels.Add(l);
                }
            }
            foreach (ObjectLabel l in removingLabels)
            {
                if (l.trackObject)
                    Destroy(l.trackObject.gameObject);
                labels.Remove(l);
            }
            ListPool<ObjectLabel>.Return(removingLabels);

            // Runs once per mode change: closes any open tooltip and sets each label active by
            // alwaysVisible or the new mask. The pass below can still override this in the same
            // frame.
            if (showMode != _lastFrame_showMode)
            {
                SimpleTooltip.CloseTooltip();

                _lastFrame_showMode = showMode;
                
                foreach (ObjectLabel l in labels)
                {
                    bool isVisible = IsLabelVisible(l.labelType);
                    l.trackObject.gameObject.SetActive(l.alwaysVisible || isVisible);
                }
            }

            {
                bool isCameraRelevant = ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.LOCKED ||
                                        ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.TOPDOWN;
                
                GeometryUtility.CalculateFrustumPlanes(Camera.main, _planes);
               
                foreach ( ObjectLabel l in labels)
                {
                    // && binds tighter than ||, so always-visible labels skip both the mask and
                    // the frustum test. Other labels need their type in the mask and a 10-unit
                    // cube around the target inside the view. In both cases the camera mode must
                    // be locked or top-down.
                    bool visible = l.alwaysVisible
                                   || IsLabelVisible(l.labelType)
                                   && GeometryUtility.TestPlanesAABB(_planes, new Bounds(l.referenceObject.transform.position, Vector3.one * 10));
                    visible &= isCameraRelevant;

                    // if it's visible we'll do an update of the text
                    if (visible)
                    {
                        string s = l.labelTextGetter(l.referenceObject);
                        
                        // name it accordingly for debugging
                        l.trackObject.transform.name = s;
                        // and update the text
                        l.text.text = s;
                    }

                    if (l.trackObject.gameObject.activeSelf != visible)
                    {
                        l.trackObject.gameObject.SetActive(visible);
                    }
                }
            }
        }

        /// <summary>
        /// During the tutorial no edit-mode handlers are attached, so edit modes do not toggle
        /// label raycasting then.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive) return;

            foreach (EditMode editMode in EditMode.editModes)
            {
                editMode.modeEnabled += OnEditModeEnabled;
                editMode.modeDisabled += OnEditModeDisabled;
            }
        }
    }
}
