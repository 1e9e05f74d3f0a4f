/*
 * Fades a vehicle and any product it carries while its lock override has disableLocking set. It
 * listens for disableLockingChanged and asks the base class to refresh the visuals.
 * ApplyVisualizations then picks the fade material, or none, from the current flag.
 */
using UnityEngine;

namespace ProjectAutomata;

public class VehicleLockOverrideVisuals : VehicleFadingOverrideVisualsBase
{
	private VehicleLockOverride _lockOverride;

	private void Awake()
	{
		_lockOverride = GetComponent<VehicleLockOverride>();
		_lockOverride.disableLockingChanged += OnLockChange;
	}

	private void OnLockChange(bool disableLock)
	{
		TriggerVisualsChange();
	}

	public override void ApplyVisualizations(ref VehicleVisualizationManager.VehicleVisualizationContext context)
	{
		context.vehicleMaterial = (_lockOverride.disableLocking ? fadeMaterial : null);
		if (context.hasProduct)
		{
			context.productMaterial = (_lockOverride.disableLocking ? fadeMaterial : null);
		}
	}

	public override bool AreVisualDirty()
	{
		return false;
	}
}
