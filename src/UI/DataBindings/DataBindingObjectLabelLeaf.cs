/*
 * Shows the bound value, upper-cased, as a world-space label registered with ObjectLabelManager,
 * and as a hover tooltip when that label type is hidden. The label is created once in UpdateLeaf,
 * and the labelCreated flag stops it from being created again. Start runs the first update, so the
 * label appears without waiting for a value change. When a Building on the same object changes
 * owner, the old labels are removed and the flag is cleared, so the label is rebuilt and can
 * switch to the non-player prefab. Awake subscribes to that owner event and OnDestroy
 * unsubscribes.
 */
using ProjectAutomata;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/Object Label Leaf")]
    public class DataBindingObjectLabelLeaf : DataBindingLeaf, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject labelOverridePrefab;
        public GameObject labelOverridePrefabIfNotPlayer;
        public Vector3 tooltipOffset;
        public bool alwaysVisible;

        public ObjectLabelType labelType = ObjectLabelType.REGION;
        public float visibilityMaxOrthoSize = 25f;

        private bool tooltipOpened;
        private bool labelCreated;

        /// <summary>
        /// The lambda passed to CreateObjectLabel reads this property, so the label follows the
        /// current cachedObject. It shows "ERROR" while nothing is cached.
        /// </summary>
        private string str
        {
            get { return cachedObject != null ? cachedObject.ToString().ToUpper() : "ERROR"; }
        }

        /// <summary>
        /// Replaces the base Awake without calling it, so only the owner subscription happens here.
        /// </summary>
        public override void Awake()
        {
            Building building = GetComponent<Building>();
            if (building != null)
                building.onOwnerChanged += BuildingOwnershipChanged;
        }

        private void BuildingOwnershipChanged(IActorOwned arg1, IActor arg2, IActor arg3)
        {
            // Removes the existing label before clearing the flag, so the next update creates a
            // single fresh label for the new owner.
            ProjectAutomata.ManagerBehaviour<ObjectLabelManager>.instance.RemoveObjectLabels(gameObject);
            labelCreated = false;
            _Update();
        }

        /// <summary>
        /// An empty override, so whatever the base class does on enable is skipped for this leaf.
        /// </summary>
        public override void OnEnable()
        {
        }

        public void Start()
        {
            _Update();
        }


        private void OnDestroy()
        {
            Building building = GetComponent<Building>();
            if (building != null)
                building.onOwnerChanged -= BuildingOwnershipChanged;
        }

        protected override void UpdateLeaf()
        {
            if (!labelCreated)
            {
                GameObject prefab = labelOverridePrefab;
                // The non-player prefab is used only when it is assigned and a Building on this
                // object has an owner other than the local player. Otherwise labelOverridePrefab
                // is passed, even if it is null.
                if (labelOverridePrefabIfNotPlayer != null)
                {
                    Building b = this.GetComponent<Building>();
                    if (b != null && b.buildingOwner != Player.localPlayer)
                    {
                        prefab = labelOverridePrefabIfNotPlayer;
                    }
                }

                ProjectAutomata.ManagerBehaviour<ObjectLabelManager>.instance.CreateObjectLabel(gameObject, o => str,
                    tooltipOffset, labelType, visibilityMaxOrthoSize, alwaysVisible, prefab);
                labelCreated = true;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (alwaysVisible)
            {
                return;
            }

            // Opens a tooltip only while the manager reports this label type as hidden, so the
            // same text is not shown twice.
            if (!ProjectAutomata.ManagerBehaviour<ObjectLabelManager>.instance.IsVisible(labelType))
            {
                SimpleTooltip.OpenTooltip(str, transform, tooltipOffset);
                tooltipOpened = true;
            }
        }


        public void OnPointerExit(PointerEventData eventData)
        {
            if (alwaysVisible)
            {
                return;
            }

            // Closes only a tooltip that this component opened.
            if (tooltipOpened)
            {
                SimpleTooltip.CloseTooltip();
            }
        }
    }
}
