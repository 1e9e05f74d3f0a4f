/*
 * Shows a building's name and description, with no parameter rows, while the pointer is over this
 * object. It hides them on exit and uses the GameObject as context.
 */
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class QueryContextBuilding : BuildingBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public void OnPointerEnter(PointerEventData eventData)
        {
            ManagerBehaviour<QueryToolUI>.instance.ShowInfo(new QueryInfo(building.buildingName, building.description), null, gameObject);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            ManagerBehaviour<QueryToolUI>.instance.HideInfo(gameObject);
        }
    }
}
