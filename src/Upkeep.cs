/*
 * Charges a building's running cost. Monthly upkeep is a share of the building's base cost plus
 * any registered extra-upkeep delegates, scaled by difficulty, owner and efficiency modifiers, and
 * never lower than a minimum share. At each day's end a thirtieth of the active monthly figure is
 * added up and working days are counted. At each month start both totals go to analysis, the
 * added-up sum is paid from the owner to the settlement or the state, and both totals reset. The
 * totals are saved with the game.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
  [SavegameEntityComponent]
  [RequireComponent(typeof(Building))]
  public class Upkeep : BuildingBehaviour
  {
    [GameDataObjectProperty(typeof(Formula))]
    public Formula monthlyUpkeep;
    public float minUpkeep = 0.25f;
    public bool requireCanWorkState = true;
    [Range(0, 1)]
    public float buildingCostPercentage = 0.25f;
    public bool onlyIfUserEnabled = true;

    private LazyComponentRef<IBuildingEfficiency> _efficiency;

    private IBuildingEfficiency efficiency
    {
      get { return _efficiency.Get(this); }
    }

    [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
    public AnalysisItemDefinition upkeepAnalysisItemDef;

    [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
    public AnalysisItemDefinition uptimeAnalysisItemDef;

    /// <summary>
    /// The list is created in Awake, so registering a delegate before Awake fails on a null list.
    /// </summary>
    List<AdditionalUpkeepDelegate> delegates;

    [SavegameSerialized]
    private float upkeep;

    [SavegameSerialized]
    private int daysUp;

    /// <summary>
    /// Every month counts as 30 days here, whatever its calendar length.
    /// </summary>
    private const float ONE_OVER_DAYS_IN_A_MONTH = 1.0f / 30;

    /// <summary>
    /// This figure is the base share plus additional upkeep, with no modifiers applied.
    /// </summary>
    public float totalMonthlyUpkeepWithoutModifiers
    {
      get { return GetMonthlyUpkeep(GetMonthlyUpkeepOptions.WITH_ADDITIONAL_UPKEEP); }
    }

    public float totalMonthlyUpkeep
    {
      get { return GetMonthlyUpkeep(); }
    }

    public float totalActiveMonthlyUpkeep
    {
      get { return GetActiveMonthlyUpkeep(); }
    }

    public bool shouldPayUpkeep
    {
      get
      {
        return (!requireCanWorkState || building.IsStateFlagSet(BuildingStateFlags.CanWork)) &&
               (!onlyIfUserEnabled || building.IsStateFlagSet(BuildingStateFlags.UserEnabled));
      }
    }

    public delegate float AdditionalUpkeepDelegate();

    public void DeregisterAdditionalUpkeep(AdditionalUpkeepDelegate d)
    {
      delegates.Remove(d);
    }

    public void RegisterAdditionalUpkeep(AdditionalUpkeepDelegate d)
    {
      delegates.Add(d);
    }

    [Flags]
    public enum GetMonthlyUpkeepOptions
    {
      PURE = 0,
      WITH_ADDITIONAL_UPKEEP = 1 << 0,
      WITH_MODIFIERS = 1 << 1,
      WITH_EVERYTHING = WITH_ADDITIONAL_UPKEEP | WITH_MODIFIERS,
    }

    public float GetMonthlyUpkeep(GetMonthlyUpkeepOptions options = GetMonthlyUpkeepOptions.WITH_EVERYTHING,
      UpkeepModifierType modifierType = UpkeepModifierType.ALL)
    {
      // Example: base cost 1000 at 0.25 gives 250, with a floor of 62.5 when minUpkeep is 0.25.
      // Delegates adding 50 make 300, and a 0.5 modifier makes 150, so the result is 150. With a
      // 0.1 modifier, 30 is raised to the floor of 62.5.
      var baseCost = building.baseCost * buildingCostPercentage;
      var minUpkeepCost = baseCost * minUpkeep;
      var final = baseCost;

      if ((options & GetMonthlyUpkeepOptions.WITH_ADDITIONAL_UPKEEP) != 0)
      {
        foreach (var d in delegates)
          final += d();
      }

      if ((options & GetMonthlyUpkeepOptions.WITH_MODIFIERS) != 0)
        final *= GetUpkeepModifier(modifierType);

      return Mathf.Max(final, minUpkeepCost);
    }

    public float GetActiveMonthlyUpkeep()
    {
      // A building that should not pay still accrues the floor share, not zero.
      return shouldPayUpkeep ? GetMonthlyUpkeep() : GetMinUpkeep();
    }

    public float GetMinUpkeep()
    {
      return building.baseCost * buildingCostPercentage * minUpkeep;
    }

    private void Awake()
    {
      delegates = new List<AdditionalUpkeepDelegate>();
    }

    private void Start()
    {
      if (analysis != null)
      {
        analysis.InitializeAnalysisItemDefUsages(new AnalysisItemDefinition[]
        {
          upkeepAnalysisItemDef, uptimeAnalysisItemDef,
        });
      }

      TimeManager.instance.onMonthStart += OnMonthStart;
      TimeManager.instance.onDayEnd += OnDayEnd;
    }

    private void OnDestroy()
    {
      if (TimeManager.instance == null) return;
      TimeManager.instance.onMonthStart -= OnMonthStart;
      TimeManager.instance.onDayEnd -= OnDayEnd;
    }

    private void OnDayEnd(GameDate gd)
    {
      UpdateUpkeep();
      UpdateUpTime();
    }

    private void UpdateUpkeep()
    {
      // Example: an active monthly upkeep of 300 adds 10 per day.
      upkeep += totalActiveMonthlyUpkeep * ONE_OVER_DAYS_IN_A_MONTH;
    }

    private void UpdateUpTime()
    {
      // Counts only days on which the building is both user-enabled and working.
      var isOnline = building.IsStateFlagSet(BuildingStateFlags.UserEnabled) &&
                     building.IsStateFlagSet(BuildingStateFlags.IsWorking);
      if (!isOnline) return;
      daysUp++;
    }

    private void OnMonthStart(GameDate gd)
    {
      if (analysis != null)
      {
        analysis.LogAnalysisData(upkeepAnalysisItemDef, upkeep);
        // Uptime is logged as a percentage of 30 days, so 15 working days log 50.
        analysis.LogAnalysisData(uptimeAnalysisItemDef, daysUp / 30.0 * 100);
      }

      // Nothing is sent for a zero total, but both totals are reset either way.
      if (upkeep > 0)
      {
        // The payment goes to the building's settlement if it has one, otherwise to the state.
        var sink = building.settlement
          ? building.settlement.Get<IMoneyAgent>()
          : State.instance.Get<IMoneyAgent>();

        MoneyManager.instance.EasyMoneySend(
          building.buildingOwner.Get<IMoneyAgent>(),
          sink,
          upkeep,
          MoneyManager.instance.upkeepCategory,
          transform.position
        );
      }

      upkeep = 0;
      daysUp = 0;
    }

    public float GetUpkeepModifier(UpkeepModifierType modifierType = UpkeepModifierType.ALL)
    {
      var final = 1f;

      // Each flag in modifierType adds its factor. Starting from 1, the factors multiply, so flags
      // that are not set leave the result unchanged.
      if ((modifierType & UpkeepModifierType.DIFFICULTY) != 0)
        final *= GameParametersManager.instance.difficulty.upkeep;

      if ((modifierType & UpkeepModifierType.ACTOR_MODIFIERS) != 0)
        final *= building.buildingOwner.modifiers.GetUpkeepModifier(building);

      if ((modifierType & UpkeepModifierType.BUILDING_EFFICIENCY) != 0)
        final *= Mathf.Max(efficiency?.upkeepModifier ?? 1, 0);

      return final;
    }
  }
}
