/*
 * When the world becomes ready, whether new or loaded, sets the building's buildingPanelName to
 * the value configured on this component.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
  public class RegionCenter : BuildingBehaviour, IWorldReadyListener
  {
    [FormerlySerializedAs("_buildingPanelName")]
    public string buildingPanelName;

    public void OnWorldBecameReady(bool isLoadedFromSavegame)
    {
      building.buildingPanelName = buildingPanelName;
    }
  }
}
