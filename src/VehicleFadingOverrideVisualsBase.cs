/*
 * Base component for vehicle visual overrides. Subclasses can rewrite the visualization context,
 * report whether their visuals need refreshing, react to vehicle and product renderers being set
 * up, and raise onVisualsChange through TriggerVisualsChange. Instances order by priority.
 */
using System;
using UnityEngine;

namespace ProjectAutomata;

public class VehicleFadingOverrideVisualsBase : VehicleBehaviour, IComparable<VehicleFadingOverrideVisualsBase>
{
    public Material fadeMaterial;
    public int priority;

    public event Action onVisualsChange;

    public virtual void ApplyVisualizations(ref VehicleVisualizationManager.VehicleVisualizationContext context)
    {
    }

    public virtual bool AreVisualDirty()
    {
        return false;
    }

    public virtual void OnVehicleRendererInitialized(Renderer renderer)
    {
    }

    protected void TriggerVisualsChange()
    {
        if (this.onVisualsChange != null)
        {
            this.onVisualsChange();
        }
    }

    public virtual void OnProductRendererInitialized(Renderer renderer)
    {
    }

    public int CompareTo(VehicleFadingOverrideVisualsBase other)
    {
        // Sorts ascending by priority, so lower values come first.
        return this.priority.CompareTo(other.priority);
    }
}
