/*
 * Supplies world data from the tutorial manager's active tutorial.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class TutorialWorldDataProvider : MonoBehaviour, IWorldDataProvider
  {
    public WorldData world => TutorialManager.instance.tutorial.worldData;
  }
}
