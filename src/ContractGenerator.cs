/*
 * Builds randomized delivery contracts for a settlement from an editor-configured asset. When no
 * product is given, it picks one from recipes unlocked by enough players, weighting product
 * categories with the category chance table. It then derives duration, amount, reward and penalty
 * from the configured ranges, the product's first recipe and the global market price. The unlocked
 * recipe list is cached and rebuilt after productCacheUpdateTime seconds of unscaled time, and
 * OnEnable resets that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Contract Generator", menuName = "Rise of Industry/Contract Generator")]
	public class ContractGenerator : ScriptableObject
	{
		public DeliveryContract GenerateNewContract(Settlement settlement, ProductDefinition productDefinition = null)
		{
			// Stays 1 when a definition is passed in; otherwise it is taken from the chosen
			// product's result amount.
			int amountPerRun = 1;
			if (productDefinition == null)
			{
				Product product = this.GenerateProduct();
				if (product != null)
				{
					amountPerRun = product.amount;
					productDefinition = product.definition;
				}
			}
			if (productDefinition == null)
			{
				Debug.LogWarning("Could not generate contract at this time!");
				return null;
			}
			// Only the first recipe is used, and its gameDays sets how many production runs fit
			// into the duration.
			Recipe recipe = RecipeDatabase.instance.GetRecipes(productDefinition).First<Recipe>();
			int duration = this.RandomValue(this.durationRange);
			float priceChange = this.RandomValue(this.priceChangeRange) * (1f + ManagerBehaviour<GameParametersManager>.instance.difficulty.prices);
			// Example: duration 120, a recipe of 30 game days, 2 units per run and a difficulty
			// roll of 1 give floor(4 × 2 × 1) = 8 units.
			int amount = Mathf.FloorToInt((float)((float)duration / recipe.gameDays) * (float)amountPerRun * this.RandomValue(this.contractDifficulty));
			float finalPrice = ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(productDefinition, null);
			ulong rewardMoney = (ulong)(finalPrice * priceChange * (float)amount);
			ContractResult reward = new ContractResult(rewardMoney, 1);
			// The penalty is a share of the reward: a reward of 1000 with penaltyPercentage 0.5
			// gives 500, stored with sign -1 while the reward carries +1.
			ulong penaltyMoney = (ulong)((float)rewardMoney * this.penaltyPercentage);
			ContractResult penalty = new ContractResult(penaltyMoney, -1);
			string contractName = string.Format(this.nameTemplate, amount, productDefinition.productName, settlement.settlementName);
			return new DeliveryContract(settlement, duration, priceChange, amount, settlement.buildings.contractTarget, productDefinition, reward, penalty, contractName);
		}

		private Product GenerateProduct()
		{
			List<Recipe> availableRecipes = this.GetAvailableRecipes();
			if (availableRecipes.Count > 0)
			{
				// The default category is that of the first available recipe's first product, and
				// it is kept if the weighted roll selects nothing.
				DataCategory selectedProductCategory = availableRecipes[0].result.First<Product>().category;
				IEnumerable<Product> availableProducts = availableRecipes.SelectMany((Recipe rec) => rec.result);
				IEnumerable<DataCategory> availableCategories = (from res in availableProducts
				select res.category).Distinct<DataCategory>();
				// Uses the first chance entry whose category appears among the available products;
				// if no entry matches, no product is generated.
				ContractGenerator.UnlockedCategoryChance unlockedCategoryChance = this.categoryChances.FirstOrDefault((ContractGenerator.UnlockedCategoryChance ucc) => availableCategories.Contains(ucc.category));
				if (unlockedCategoryChance != null)
				{
					float probabilitySum = unlockedCategoryChance.catProbabilities.Sum((ContractGenerator.CategoryChance cp) => (!availableCategories.Contains(cp.category)) ? 0f : cp.probability);
					// The roll falls in [0, sum), where the sum covers only available categories.
					// Each available entry subtracts its weight until the roll goes negative.
					// Example: weights 0.2 and 0.8 with a roll of 0.5 pick the second.
					float roll = (float)World.instance.deterministicRandom.NextDouble() * probabilitySum;
					for (int i = 0; i < unlockedCategoryChance.catProbabilities.Length; i++)
					{
						ContractGenerator.CategoryChance categoryChance = unlockedCategoryChance.catProbabilities[i];
						if (availableCategories.Contains(categoryChance.category))
						{
							roll -= categoryChance.probability;
							if (roll < 0f)
							{
								selectedProductCategory = categoryChance.category;
								break;
							}
						}
					}
					// Chooses at random among available products inside the selected category that
					// allow contracts.
					return availableProducts.Where((Product p) => p.category.IsInCategory(selectedProductCategory) && !p.definition.disableContracts).ToArray<Product>().RandomItem(true);
				}
			}
			return null;
		}

		public bool CanGenerateContract()
		{
			return this.GetAvailableRecipes().Count > 0;
		}

		private List<Recipe> GetAvailableRecipes()
		{
			if (Time.unscaledTime > this.nextRecipeCacheUpdate)
			{
				this.recipeCache.Clear();
				foreach (UnityEngine.Object @object in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
				{
					ProductDefinition product = (ProductDefinition)@object;
					if (!product.disableContracts)
					{
						foreach (Recipe recipe in RecipeDatabase.instance.GetRecipes(product))
						{
							if (this.IsRecipeUnlocked(recipe))
							{
								this.recipeCache.Add(recipe);
							}
						}
					}
				}
				this.nextRecipeCacheUpdate = Time.unscaledTime + this.productCacheUpdateTime;
			}
			return this.recipeCache;
		}

		private bool IsRecipeUnlocked(Recipe recipe)
		{
			int unlockCount = 0;
			// The local player counts as one unlock, and AI players are added one by one. The
			// method returns as soon as requiredUnlocks is reached, so a requiredUnlocks of 0 or
			// less always passes.
			unlockCount += ((!Player.localPlayer.techTree.IsRecipeUnlocked(recipe)) ? 0 : 1);
			if (unlockCount >= this.requiredUnlocks)
			{
				return true;
			}
			using (List<AiPlayer>.Enumerator enumerator = ManagerBehaviour<AiPlayerManager>.instance.aiPlayers.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					AiPlayer aiPlayer = enumerator.Current;
					unlockCount += ((!aiPlayer.techTree.IsRecipeUnlocked(recipe)) ? 0 : 1);
					if (unlockCount >= this.requiredUnlocks)
					{
						return true;
					}
				}
			}
			return false;
		}

		private int RandomValue(RangedInt rangedInt)
		{
			return World.instance.deterministicRandom.Next(rangedInt.min, rangedInt.max);
		}

		private float RandomValue(RangedFloat rangedfloat)
		{
			// Interpolates linearly between the bounds by a uniform draw, so a range of 1 to 1
			// always yields 1.
			return Mathf.Lerp(rangedfloat.minValue, rangedfloat.maxValue, (float)World.instance.deterministicRandom.NextDouble());
		}

		private void OnEnable()
		{
			this.nextRecipeCacheUpdate = 0f;
			this.recipeCache.Clear();
		}

		public int requiredUnlocks;

		public string nameTemplate;

		/// <summary>
		/// Contract length, divided by a recipe's gameDays to count production runs.
		/// </summary>
		public RangedInt durationRange = new RangedInt(90, 180);

		public RangedFloat priceChangeRange = new RangedFloat(1.5f, 3f);

		[Range(0f, 1f)]
		public float penaltyPercentage = 0.5f;

		public RangedFloat contractDifficulty = new RangedFloat(1f, 1f);

		public ContractGenerator.UnlockedCategoryChance[] categoryChances;

		public float productCacheUpdateTime = 10f;

		private float nextRecipeCacheUpdate;

		private List<Recipe> recipeCache = new List<Recipe>();

		[Serializable]
		public class CategoryChance
		{
			[GameDataObjectProperty(typeof(DataCategory), "productCategories")]
			public DataCategory category;

			[Range(0f, 1f)]
			public float probability;
		}

		[Serializable]
		public class UnlockedCategoryChance
		{
			[GameDataObjectProperty(typeof(DataCategory), "productCategories")]
			public DataCategory category;

			/// <summary>
			/// Categories that are unavailable at generation time are skipped and left out of the
			/// probability sum.
			/// </summary>
			public ContractGenerator.CategoryChance[] catProbabilities;
		}
	}
}
