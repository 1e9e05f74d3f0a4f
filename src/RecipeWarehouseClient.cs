/*
 * Warehouse client for a recipe-based building: it requests the current recipe's ingredients,
 * sends out its results, and predicts recurring pushes and pulls from the recipe's amounts and
 * game-day duration. The cycles setting is clamped so that one step beyond cyclesMax stands for
 * unlimited cycles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

public class RecipeWarehouseClient : WarehouseClientBase, IWarehousePushPredictor, IWarehousePullPredictor
{
	public int cyclesMin;

	public int cyclesMax = 3;

	private LazyComponentRef<RecipeUser> _recipeUser;

	[SerializeField]
	[SavegameSerialized]
	private int _cycles = 2;

	public override int cycles
	{
		get
		{
			return _cycles;
		}
		set
		{
			// With cyclesMin 0 and cyclesMax 3, setting 10 stores 4, which infiniteCycles reports
			// as unlimited; setting -2 stores 0.
			_cycles = Mathf.Clamp(value, cyclesMin, cyclesMax + 1);
		}
	}

	public override bool infiniteCycles => cycles > cyclesMax;

	public RecipeUser recipeUser => _recipeUser.Get(this);

	public Recipe recipe => recipeUser?.currentRecipe;

	public override bool hasAllNeededProducts => recipeUser.isProducing;

	public override bool canPush => true;

	public override bool canPull => true;

	public override ReadOnlyList<Product> GetNeededProducts()
	{
		// Falls back to the recipe user's initial recipe so that a recipe is picked before its
		// ingredients are read.
		if (!recipe)
		{
			recipeUser.SetInitialRecipe();
		}
		return new ReadOnlyList<Product>(recipe.ingredients.entries);
	}

	public override int CountNeededAmount(Product ingredient)
	{
		// Whether the building is currently producing is passed as the has-everything flag.
		return CountNeededAmountCommon(ingredient, infiniteCycles, cycles, hasAllNeededProducts);
	}

	public override void WriteMySettingsTo(object other)
	{
		RecipeWarehouseClient recipeWarehouseClient = (RecipeWarehouseClient)other;
		recipeWarehouseClient.cycles = cycles;
		base.WriteMySettingsTo(other);
	}

	public List<PredictedRecurringTransport> GetPredictedPush(List<PredictedRecurringTransport> preAlloc = null)
	{
		ListPool<PredictedRecurringTransport>.GetIfNull(ref preAlloc);
		RecipeUser recipeUser = this.recipeUser;
		if (Utils.IsNull(recipeUser))
		{
			return preAlloc;
		}
		Recipe currentRecipe = recipeUser.currentRecipe;
		foreach (Product current in currentRecipe.result)
		{
			// Push predictions are made only when a warehouse is assigned; the pull predictions
			// below are added without a warehouse.
			if ((bool)warehouse)
			{
				preAlloc.Add(new PredictedRecurringTransport
				{
					amount = current.amount,
					daysInterval = currentRecipe.gameDays,
					definition = current.definition,
					warehouse = warehouse
				});
			}
		}
		return preAlloc;
	}

	public List<PredictedRecurringTransport> GetPredictedPull(List<PredictedRecurringTransport> preAlloc = null)
	{
		ListPool<PredictedRecurringTransport>.GetIfNull(ref preAlloc);
		RecipeUser recipeUser = this.recipeUser;
		if (Utils.IsNull(recipeUser))
		{
			return preAlloc;
		}
		Recipe currentRecipe = recipeUser.currentRecipe;
		foreach (Product ingredient in currentRecipe.ingredients)
		{
			preAlloc.Add(new PredictedRecurringTransport
			{
				amount = ingredient.amount,
				daysInterval = currentRecipe.gameDays,
				definition = ingredient.definition
			});
		}
		return preAlloc;
	}

	protected override ReadOnlyList<Product> GetSendingProducts()
	{
		return new ReadOnlyList<Product>(recipe.result.entries);
	}

	public bool HasDistributorForRecipeResult()
	{
		// With no recipe there is nothing to distribute; otherwise every result product needs a
		// distributor, so one missing product gives false.
		if (!recipe)
		{
			return false;
		}
		foreach (Product item in recipe.result)
		{
			if (!HasDistributorForProduct(item.definition))
			{
				return false;
			}
		}
		return true;
	}
}
