/*
 * Reports the sibling Factory's current progress as production progress; _factory is set only in
 * Awake.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class FactoryProductionProgressProvider : MonoBehaviour, IProductionProgressProvider
  {
    private Factory _factory;

    public float GetProductionProgress()
    {
      return _factory.currentProgress;
    }

    private void Awake()
    {
      _factory = this.GetComponent<Factory>();
    }
  }
}
