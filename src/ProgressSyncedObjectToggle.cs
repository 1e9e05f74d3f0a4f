/*
 * Shows or hides configured objects every frame according to production progress. An entry is
 * shown once progress reaches its threshold and, if onlyIfWorking is set, only while the building
 * has both the CanWork and IsWorking flags. The progress provider is taken from the same
 * GameObject in Awake.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
  public class ProgressSyncedObjectToggle : BuildingBehaviour
  {
    [Serializable]
    public class ConfigEntry
    {
      public GameObject target;

      [Range(0f, 1f)]
      public float progress;

      public bool onlyIfWorking = true;
    }

    private IProductionProgressProvider _productionProgressProvider;

    public ConfigEntry[] targets;

    private void SetObjectActiveState(GameObject go, bool active)
    {
      var particleSystems = ListPool<ParticleSystem>.Get();
      go.GetComponentsInChildren(particleSystems);

      // Without particle systems the object itself is toggled, and only when its state differs.
      if (particleSystems.Count == 0)
      {
        if (go.activeSelf != active)
        {
          go.SetActive(active);
        }
        ListPool<ParticleSystem>.Return(particleSystems);
        return;
      }

      // With particle systems the GameObject stays as it is and emission is started or stopped
      // instead; StopEmitting lets live particles finish.
      foreach (var particleSystem in particleSystems)
      {
        if(particleSystem.isEmitting == active)
        {
          continue;
        }

        if (active)
        {
          particleSystem.Play();
        }
        else
        {
          particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
      }
      ListPool<ParticleSystem>.Return(particleSystems);
    }

    private void Awake()
    {
      this._productionProgressProvider = this.GetComponent<IProductionProgressProvider>();
    }

    private void Update()
    {
      var progress = this._productionProgressProvider.GetProductionProgress();
      bool isWorking = building.IsStateFlagSet(BuildingStateFlags.CanWork)
        && building.IsStateFlagSet(BuildingStateFlags.IsWorking);
      foreach (var configEntry in this.targets)
      {
        bool showSelf = progress >= configEntry.progress
          && (!configEntry.onlyIfWorking || isWorking);
        this.SetObjectActiveState(configEntry.target, showSelf);
      }
    }
  }
}
