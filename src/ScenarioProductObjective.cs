/*
 * Scenario objective that completes once the local player has produced a target amount of one
 * product. At each day end it adds the last day's production, read from the scenario manager's
 * recipe tracker, to a counter capped at the target. Score and progress are the counter's share of
 * the target. In JSON its data carries the product as an asset name and resolves it back to the
 * asset after loading.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
namespace ProjectAutomata {
[CreateAssetMenu(menuName = "Rise of Industry/Scenarios/Objectives/Product Production")]
public class ScenarioProductObjective
	: ScenarioObjective<ScenarioProductObjective.Data>
{
	public Data defaultData;
	public int maxScoreReward;

	public override bool pollingEnabled => true;

	public override bool PollCompletedOnDayEnd(GameDate today)
	{
		var data = this.data;
		// Example: with a target of 100, a counter of 90 and 25 produced in the last day, min(100,
		// 115) = 100 and the objective completes; the cap keeps the counter from passing the
		// target.
		data.productCounter = Mathf.Min(
			this.data.targetProductAmount,
			this.data.productCounter + ManagerBehaviour<ScenarioManager>.instance.recipeUserTracker.GetProductionInRange(
				this.data.targetProduct,
				Player.localPlayer,
				today - GamePeriod.day,
				today));
		// The updated copy is stored back through the data property before the completion check.
		this.data = data;
		return data.productCounter >= this.data.targetProductAmount;
	}

	public override int CalculateScore()
	{
		var fraction = Mathf.Clamp01((float)data.productCounter / data.targetProductAmount);
		// Example: a counter of 50 against a target of 200 with maxScoreReward 40 gives 0.25 × 40
		// = 10.
		return Mathf.RoundToInt(fraction * maxScoreReward);
	}

	public override float GetProgress()
	{
		return Mathf.Clamp01((float)data.productCounter / data.targetProductAmount);
	}

	public override string GetStatus()
	{
		return string.Format(base.GetStatus(), data.targetProduct.productName, data.productCounter, data.targetProductAmount);
	}

	public override string GetDescription(Data data)
	{
		return string.Format(base.GetDescription(data), data.targetProduct.productName, data.targetProductAmount);
	}

	public override bool Validate(Data data, ScenarioLocalizations localizations, IList<string> messages)
	{
		if (data == null)
		{
			// objective can be empty by design (just speed or money objective)
			return true;
		}

		if (!data.targetProduct)
		{
			messages.Add(localizations.warnings.missingProduct);
			return false;
		}
		return true;
	}

	public override SVGImporter.SVGAsset GetIcon(Data data)
	{
		// Falls back to the category icon when there is no data or no product.
		return data?.targetProduct?.svgIcon ?? base.GetIcon(data);
	}

	public override IScenarioObjectiveData CreateData()
	{
		// A shallow copy, so progress recorded on this objective does not change the default data.
		return defaultData.Copy();
	}

	[Serializable]
	[SavegameSpecialSerialized]
	public new class Data : EmptyData
	{
		[GameDataObjectProperty(typeof(ProductDefinition))]
		[SavegameSerialized(isGameDataEntity = true)]
		[JsonIgnore]
		public ProductDefinition targetProduct;

		[SavegameSerialized]
		public int targetProductAmount;

		[SavegameSerialized]
		[HideInInspector]
		public int productCounter;

		/// <summary>
		/// The product is written to JSON as this name, in place of the ignored targetProduct
		/// reference.
		/// </summary>
		[JsonProperty]
		private string _productName;

		public Data()
		{

		}

		public Data(ProductDefinition targetProduct, int targetProductAmount)
		{
			this.targetProduct = targetProduct;
			this.targetProductAmount = targetProductAmount;
		}

		[OnSerializing]
		private void OnSerializing(StreamingContext context)
		{
			_productName = targetProduct.name;
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// Resolves the asset by name after loading, then clears the name; OnSerializing sets
			// it again before the next write.
			targetProduct = ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>(_productName);
			_productName = null;
		}

		public Data Copy()
		{
			return (Data)MemberwiseClone();
		}
	}
}
}
