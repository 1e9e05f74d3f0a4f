/*
 * Hides the transport visualization when it is showing this building and the building passes to
 * someone other than the local player, unless _showNonOwned is set; it also hides on destroy.
 * OnCreated reads the Building from its own GameObject rather than from the argument and
 * subscribes to owner changes, and OnDestroy unsubscribes.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class BuildingTransportViz : MonoBehaviour, IBuildingCreatedCallbackReceiver
  {
    private Building _building;
    [SerializeField] private bool _showNonOwned;

    public void OnCreated(Building building)
    {
      _building = this.GetComponent<Building>();
      _building.onOwnerChanged += OnOwnerChange;
    }

    private void OnOwnerChange(IActorOwned owned, IActor oldOwner, IActor newOwner)
    {
      if (!_showNonOwned && newOwner != Player.localPlayer)
      {
        Hide();
      }
    }

    private void Hide()
    {
      if (ManagerBehaviour<TransportVisualizationManager>.instance &&
          ManagerBehaviour<TransportVisualizationManager>.instance.building == _building)
      {
        ManagerBehaviour<TransportVisualizationManager>.instance.HideTransport();
      }
    }

    private void OnDestroy()
    {
      Hide();
      if (_building)
      {
        _building.onOwnerChanged -= OnOwnerChange;
      }
    }
  }
}
