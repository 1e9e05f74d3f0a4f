/*
 * Exposes the settlement of the panel's building to the UI: its type, population, tagged shops,
 * prosperity label, regional permit requirement and any PR and marketing event. Most properties
 * tolerate a missing settlement by returning null, zero, false or an empty string. seekedProduct
 * is kept in step with the settlement's contracts by subscribing to advancement updates when the
 * component is enabled. Labels for prosperity come from serialized text fields so they can be
 * localized.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ProjectAutomata;

[LocalizedType]
public class SettlementUiViewModel: BuildingPanelModuleViewModel
{
    [GameDataObjectProperty(typeof(PermitType))]
    public PermitType requiredPermit;
    [GameDataObjectProperty(typeof(BuildingTag))]
    public BuildingTag shopTag;

    public int plannedProductionMaxItems = 6;


    private LazyComponentRef<PrAndMarketingEventSource> _prAndMarketingEventSource;

    [Header("Localized Text")]
    [TextArea]
    public string stagnatingText = "Stagnating";
    [TextArea]
    public string growingText = "Growing";
    [TextArea]
    public string prosperingText = "Prospering";
    [TextArea]
    public string bloatedText = "Bloated";
    [TextArea]
    public string waitingText = "Waiting For Sponsor";

    public List<ProductDefinition> seekedProduct = new();
    List<ProductDefinition> _plannedProduction = new();

    public SettlementBase settlement => building?.settlement;

    public string settlementType => settlement?.type.settlementTypeName;

    public int population => settlement?.population ?? 0;

    public List<Building> shops => settlement?.buildings.Filter(shopTag);

    public bool needsProduct {
        get {
            var count = settlement?.advancement.contracts.Count ?? 0;
            return count > 0;
        }
    }

    public List<ProductDefinition> plannedProduction => _plannedProduction;

    /// <summary>
    /// States are tested in priority order, so waiting for a sponsor wins over reaching the
    /// population limit, which wins over prospering and growing; stagnating is the fallback.
    /// </summary>
    public string prosperity {
        get {
            var growth = settlement?.growth;
            if (growth == null)
                return string.Empty;

            if (growth.IsWaitingForSponsor())
                return waitingText;

            if (growth.populationLimitReached)
                return bloatedText;

            if (growth.IsProspering())
                return prosperingText;

            if (growth.IsGrowing())
                return growingText;

            return stagnatingText;
        }
    }

    /// <summary>
    /// False without a settlement; otherwise true only when the local player lacks the required
    /// permit for the settlement's region.
    /// </summary>
    public bool playerNeedsRegionPermit => settlement && !ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(Player.localPlayer, settlement.region, requiredPermit);

    public bool isPrAndMarketingEventActive => prAndMarketingEventSource?.activeEvent != null;

    public bool isPrAndMarketingEventForPlayer => prAndMarketingEventSource?.targetedActor == Player.localPlayer;

    /// <summary>
    /// Null when there is no settlement or no active event.
    /// </summary>
    public string prAndMarketingEventDescription => settlement == null ? null : prAndMarketingEventSource?.activeEvent?.GetFormattedDescription(settlement);

    public int prAndMarketingEventDuration => prAndMarketingEventSource?.daysToEventConclusion ?? 0;

    /// <summary>
    /// The event source is resolved lazily from the settlement through the cached component
    /// reference.
    /// </summary>
    PrAndMarketingEventSource prAndMarketingEventSource => settlement == null ? null : _prAndMarketingEventSource.Get(settlement);

    public void CameraLookAt(Building building)
    {
        ManagerBehaviour<CameraManager>.instance.LookAt(building, LookAtMovementType.ANIMATED);
    }

    /// <summary>
    /// After subscribing, the handler runs once immediately so seekedProduct is filled without
    /// waiting for the first update.
    /// </summary>
    void OnEnable()
    {
        if (settlement && settlement.advancement)
        {
            settlement.advancement.onAdvancementUpdated += AdvancementUpdated;
            AdvancementUpdated(settlement.advancement);
        }
    }

    void AdvancementUpdated(SettlementAdvancement advancement)
    {
        // Rebuilds from scratch with one entry per contract, so two contracts for the same product
        // give two entries.
        seekedProduct.Clear();

        foreach (var contract in advancement.contracts)
        {
            seekedProduct.Add(contract.product);
        }
    }
}
