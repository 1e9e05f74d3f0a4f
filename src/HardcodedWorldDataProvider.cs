/*
 * Supplies world data from a WorldData asset assigned in the Inspector.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class HardcodedWorldDataProvider : MonoBehaviour, IWorldDataProvider
  {
    [SerializeField]
    private WorldData _world;
    
    public WorldData world => _world;
  }
}
