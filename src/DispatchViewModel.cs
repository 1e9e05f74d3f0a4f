using SVGImporter;

using UnityEngine;

namespace ProjectAutomata;

/// <summary>
/// One row in a dispatch list: target building, product, amount, interval, distance and
/// destination.
/// </summary>
public class DispatchViewModel
{
    public Building targetBuilding { get; private set; }
    public string targetBuildingName => targetBuilding.buildingName;
    /// <summary>
    /// Base rows cannot be toggled and carry no cost; subclasses override both.
    /// </summary>
    public virtual bool canBeToggled => false;

    public ProductDefinition product { get; set; }
    public string productName => product.productName;
    public SVGAsset productIcon => product.svgIcon;

    /// <summary>
    /// The amount of product to deliver in the next batch
    /// </summary>
    public int estimatedAmount { get; set; }

    /// <summary>
    /// The amount of days since the last delivery until the next
    /// </summary>
    public int estimatedDays { get; set; }

    /// <summary>
    /// The distance between the target and the destination
    /// </summary>
    public int distance { get; set; }

    public virtual bool hasCost => false;
    /// <summary>
    /// Zero days means no interval, so the day estimate is hidden.
    /// </summary>
    public bool hasDayEstimation => estimatedDays > 0;

    public Building destination { get; set; }
    public string destinationName => destination.buildingName;
    public SVGAsset destinationIcon => destination.svgIcon;

    /// <summary>
    /// Name getters read destination and product directly and assume both are assigned before
    /// display.
    /// </summary>
    public bool hasSettlement => destination.settlement;
    public string settlementName => destination.settlement?.settlementName;

    public virtual void SetTarget(Building targetBuilding)
    {
        this.targetBuilding = targetBuilding;
    }

    public void LookAtDestination()
    {
        ManagerBehaviour<CameraManager>.instance.LookAt(destination, LookAtMovementType.IMMEDIATE);
    }
}
