/*
 * Shows a tooltip naming the parent building while the pointer is over this object. The pointer
 * events only switch a flag on and off. Update opens the tooltip each frame while the flag is set,
 * no resource node tooltip is active, and a camera ray hits this object's own collider.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class TileHighlightTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private bool showTooltip;

        private RaycastHit hit;

        private Building owner;

        private string tooltipText = string.Empty;

        public string tooltipFormat = string.Empty;

        private const string NAME_FORMAT_PARAM = "%n";

        /// <summary>
        /// "%n" in the format is replaced by the building name once, at start. Without a parent
        /// Building, the text stays empty.
        /// </summary>
        private void Start()
        {
            owner = GetComponentInParent<Building>();
            if ((bool)owner)
            {
                tooltipText = tooltipFormat.Replace("%n", owner.buildingName).ToUpper();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            showTooltip = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            showTooltip = false;
            // The tooltip is closed on exit, because Update only ever opens it.
            SimpleTooltip.CloseTooltip();
        }

        private void Update()
        {
            // The raycast test keeps the tooltip to frames where this collider is the first thing
            // hit. The hit point, taken relative to this transform, anchors the tooltip.
            if (showTooltip && ManagerBehaviour<ResourceNodeTooltipCaster>.instance.currentNode == null && Physics.Raycast(ManagerBehaviour<CameraManager>.instance.targetCamera.ScreenPointToRay(InputManager.pointerPosition), out hit) && hit.collider.gameObject == base.gameObject)
            {
                SimpleTooltip.OpenTooltip(tooltipText, base.transform, hit.point - base.transform.position);
            }
        }
    }
}
