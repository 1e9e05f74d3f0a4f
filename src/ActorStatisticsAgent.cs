/*
 * Keeps per-actor summary statistics: a monthly cashflow rating, the tech tree with the most
 * unlocks, the regions with owned permits, and the top produced and top sold products.
 * OnLateWorldBecameReady seeds these values from the current world and subscribes to tech-unlock,
 * permit-change and month-start events; OnDestroy removes the same handlers. Cashflow is computed
 * right away and again at each month start, while the product lists are only rebuilt at a month
 * start. Only the two top lists go into the savegame; the dictionaries and category list are
 * rebuilt at runtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata;

[SavegameEntityComponent]
public class ActorStatisticsAgent : ActorComponent, IStatisticsAgent, ILateWorldReadyListener
{
	[FormerlySerializedAs("produtStatisticsRange")]
	public GamePeriod productStatisticsRange;

	/// <summary>
	/// Cap on the number of entries kept in each top list, applied with Take after sorting by
	/// amount.
	/// </summary>
	public int topProductsAmount;

	/// <summary>
	/// Net reoccurring income over the last month must be strictly greater than this to rate
	/// PROSPERING.
	/// </summary>
	public int prosperingThreshold;

	[GameDataObjectProperty(typeof(BuildingTag))]
	public BuildingTag[] statisticsTags;

	[SavegameSerialized]
	private List<Product> _topSales = new List<Product>();

	[SavegameSerialized]
	private List<Product> _topProduction = new List<Product>();

	/// <summary>
	/// Number of unlocked entries per tech tree, used to pick mainTechTree; it is filled at world
	/// ready only when the TechTreeManager is initialized, then incremented per unlock.
	/// </summary>
	private Dictionary<TechTree, int> _techTreeUnlockCount = new Dictionary<TechTree, int>();

	/// <summary>
	/// Scratch map cleared on each product update and keyed by definition, so amounts from several
	/// recipe users add up under one entry.
	/// </summary>
	private Dictionary<ProductDefinition, Product> _producedCache = new Dictionary<ProductDefinition, Product>();

	private Dictionary<ProductDefinition, Product> _soldCache = new Dictionary<ProductDefinition, Product>();

	/// <summary>
	/// Bill categories of every REOCCURRING overview category; only these are summed in
	/// ComputeCashFlow.
	/// </summary>
	private List<MoneyBillCategory> reoccurringCategories = new List<MoneyBillCategory>();


	public ActorCashflow cashflow { get; private set; }

	public TechTree mainTechTree { get; private set; }

	public List<Product> topProduction => _topProduction;

	public List<Product> topSales => _topSales;

	public List<Region> ownedPermits { get; } = new List<Region>();

	public int CountBuildingsWithTag(BuildingTag tag)
	{
		return actor.buildings.Count(tag);
	}

	public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
	{
		// Distinct keeps a bill category listed under two overview categories from being summed
		// twice in the cashflow.
		reoccurringCategories.AddRange(GameData.instance.GetAssetsRO(typeof(MoneyOverviewCategory)).Cast<MoneyOverviewCategory>().Where((MoneyOverviewCategory c) => c.type == MoneyOverviewCategory.Type.REOCCURRING)
			.SelectMany((MoneyOverviewCategory c) => c.billCategories)
			.Distinct());
		// When the manager is missing or not initialized, the counts stay empty and mainTechTree
		// stays unset until the first OnResearchUnlocked.
		if (ManagerBehaviour<TechTreeManager>.instance?.isInitialized ?? false)
		{
			ReadOnlyList<UnityEngine.Object> techTrees = GameData.instance.GetAssetsRO(typeof(TechTree));
			foreach (TechTree tree in techTrees)
			{
				int unlockCount = tree.unlocks.Count((TechTreeUnlock u) => actor.techTree.IsUnlocked(u));
				_techTreeUnlockCount[tree] = unlockCount;
			}
			// Highest count wins; OrderByDescending is stable, so on a tie the tree enumerated
			// first by the dictionary is chosen.
			mainTechTree = _techTreeUnlockCount.OrderByDescending((KeyValuePair<TechTree, int> kv) => kv.Value).First().Key;
		}
		foreach (Region region in ManagerBehaviour<RegionManager>.instance.regions)
		{
			// At start, a region is listed only when the full permit level is owned for it.
			if (ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(actor, region, ManagerBehaviour<PermitManager>.instance.fullPermit))
			{
				ownedPermits.Add(region);
			}
		}
		actor.techTree.onUnlocked += OnResearchUnlocked;
		ManagerBehaviour<PermitManager>.instance.onRegionPermitChangeEvent += OnRegionPermitChanged;
		ManagerBehaviour<TimeManager>.instance.onMonthStart += UpdateCashFlow;
		ManagerBehaviour<TimeManager>.instance.onMonthStart += UpdateProductStatistics;
		// Gives cashflow a value before the first month start; topProduction and topSales keep
		// their loaded or empty contents until then.
		UpdateCashFlow(ManagerBehaviour<TimeManager>.instance.today);
	}

	private void OnDestroy()
	{
		if (actor.techTree != null)
		{
			actor.techTree.onUnlocked -= OnResearchUnlocked;
		}
		if (ManagerBehaviour<PermitManager>.instance != null)
		{
			ManagerBehaviour<PermitManager>.instance.onRegionPermitChangeEvent -= OnRegionPermitChanged;
		}
		if (ManagerBehaviour<TimeManager>.instance != null)
		{
			ManagerBehaviour<TimeManager>.instance.onMonthStart -= UpdateCashFlow;
			ManagerBehaviour<TimeManager>.instance.onMonthStart -= UpdateProductStatistics;
		}
	}

	private void UpdateProductStatistics(GameDate today)
	{
		// The window starts productStatisticsRange before today and is clamped to MIN_DATE, so
		// early in a game it never reaches before the first date.
		GameDate fromDate = today - productStatisticsRange;
		fromDate = ((fromDate < GameDate.MIN_DATE) ? GameDate.MIN_DATE : fromDate);
		_producedCache.Clear();
		foreach (RecipeUser recipeUser in actor.buildings.recipeUsers)
		{
			foreach (Recipe availableRecipe in recipeUser.availableRecipes)
			{
				foreach (Product entry in availableRecipe.result.entries)
				{
					// Several recipe users, or several recipes with the same output, add into one
					// cache entry.
					UpdateProductAmount(_producedCache, entry.definition, recipeUser.GetProducedInRange(entry.definition, fromDate, today));
				}
			}
		}
		topProduction.Clear();
		// Sorts by amount and keeps the first topProductsAmount entries; for example, a cap of 3
		// with five products keeps the three largest.
		topProduction.AddRange(_producedCache.Values.OrderByDescending((Product pq) => pq.amount).Take(topProductsAmount));
		_soldCache.Clear();
		// Sales are only looked up for products this actor produced in the window, summed over
		// every settlement's sold count for this actor.
		foreach (KeyValuePair<ProductDefinition, Product> produced in _producedCache)
		{
			foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
			{
				UpdateProductAmount(_soldCache, produced.Key, settlement.productStatistics.GetSoldCount(produced.Key, fromDate, today, actor));
			}
		}
		topSales.Clear();
		topSales.AddRange(_soldCache.Values.OrderByDescending((Product pq) => pq.amount).Take(topProductsAmount));
	}

	/// <summary>
	/// Amounts of zero or less are ignored, so a product with no output in the window never enters
	/// the cache or the top lists.
	/// </summary>
	private void UpdateProductAmount(Dictionary<ProductDefinition, Product> dict, ProductDefinition definition, int amount)
	{
		if (amount > 0)
		{
			Product product;
			if (dict.TryGetValue(definition, out product))
			{
				product.amount += amount;
			}
			else
			{
				dict.Add(definition, Product.Create(definition, amount));
			}
		}
	}

	/// <summary>
	/// Brings the list in line with current ownership, adding or removing only when the two differ,
	/// so a region is never listed twice.
	/// </summary>
	private void OnRegionPermitChanged(Region region)
	{
		bool ownsPermit = ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(actor, region);
		bool listed = ownedPermits.Contains(region);
		if (listed && !ownsPermit)
		{
			ownedPermits.Remove(region);
		}
		else if (ownsPermit && !listed)
		{
			ownedPermits.Add(region);
		}
	}

	private void OnResearchUnlocked(TechTreeUnlock unlock)
	{
		// An unlock can sit in several trees, and each of those trees gains one.
		foreach (TechTreeUnlock.TechTreePlacement tree in unlock.trees)
		{
			_techTreeUnlockCount.SetSafe(tree.tree, _techTreeUnlockCount.GetSafe(tree.tree) + 1);
		}
		mainTechTree = _techTreeUnlockCount.OrderByDescending((KeyValuePair<TechTree, int> kv) => kv.Value).First().Key;
	}

	private void UpdateCashFlow(GameDate gd)
	{
		cashflow = ComputeCashFlow(gd);
	}

	private ActorCashflow ComputeCashFlow(GameDate today)
	{
		// The window runs from one month before today, clamped to MIN_DATE, up to yesterday, so
		// bills dated today are not counted.
		GameDate fromDate = today - GamePeriod.month;
		fromDate = ((fromDate < GameDate.MIN_DATE) ? GameDate.MIN_DATE : fromDate);
		GameDate toDate = today.AddDays(-1);
		double income = 0.0;
		double expenses = 0.0;
		foreach (MoneyBillCategory reoccurringCategory in reoccurringCategories)
		{
			income += (double)actor.money.GetIncome(fromDate, toDate, reoccurringCategory);
			expenses += (double)actor.money.GetExpenses(fromDate, toDate, reoccurringCategory);
		}
		double netIncome = income - expenses;
		double balance = ManagerBehaviour<MoneyManager>.instance.GetBalance(actor.money);
		// With a negative netIncome and a balance of exactly zero neither loss state applies, and the
		// result falls through to GAINING.
		if (netIncome < 0.0 && balance < 0.0)
		{
			return ActorCashflow.BLEEDING;
		}
		if (netIncome < 0.0 && balance > 0.0)
		{
			return ActorCashflow.LOSING;
		}
		// With a threshold of 1000, a net of 1500 rates PROSPERING, while a net of exactly 1000
		// falls through to GAINING.
		if (netIncome > (double)prosperingThreshold)
		{
			return ActorCashflow.PROSPERING;
		}
		return ActorCashflow.GAINING;
	}
}
