/*
 * Supplies world data taken from the scenario manager's current scenario.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class ScenarioWorldDataProvider : MonoBehaviour, IWorldDataProvider
  {
    public WorldData world => ScenarioManager.instance.scenarioWorldData;
  }
}
