/*
 * Base for generation steps that read a WorldData from an IWorldDataProvider on the same
 * GameObject.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public abstract class WGImportBehaviour : WGBehaviour
  {
    protected WorldData world => _provider.world;

    private IWorldDataProvider _provider;
    
    private void Awake()
    {
      _provider = GetComponent<IWorldDataProvider>();
    }
  }
}
