using System.Collections.Generic;
using ProjectAutomata;
using UI;
using UI.DataBindings;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The world around the player in the game scene: world events (their definitions in data/base/content/world-event-*.json; the
	/// dynamic event, which has no content model, made here), their objectives and the events list's effects, objective and outcomes.
	/// </summary>
	public static class WorldScene
	{
		static T Data<T>(string name) where T : UnityEngine.Object => GameData.instance.GetAsset<T>(name);

		/// <summary>The assets without a content model, once per process, after the base content is loaded.</summary>
		public static void Register()
		{
			// A dynamic event: produce ore within a few days; met, the export boom follows, missed, the export slump.
			ProductGenerationDynamicEventObjective produceOre = Asset<ProductGenerationDynamicEventObjective>("produceOre", o =>
			{
				o.descriptionText = "Produce %p";
				o.productTargets = new[] { new ObjectiveProductTarget { targetName = "Ore", amount = 50,
					productFilter = new WorldEventProductFilter { fromProducts = new[] { Data<ProductDefinition>("ore") }, fromTags = new ProductTag[0], categoryRestrictions = new DataCategory[0] } } };
			});
			DynamicWorldEventData oreDrive = Asset<DynamicWorldEventData>("oreDrive", e =>
			{
				e.eventName = "Ore drive";
				e.description = "The state asks for ore";
				e.when = 4095;
				e.durationInDays = 3;
				e.objective = produceOre;
				e.positiveEffect = new DynamicWorldEventData.DynamicWorldEventEffect { eventData = Data<StaticWorldEventData>("exportBoom"), additionalEffects = new List<WorldEventEffectData>() };
				e.negativeEffect = new DynamicWorldEventData.DynamicWorldEventEffect { eventData = Data<StaticWorldEventData>("exportSlump"), additionalEffects = new List<WorldEventEffectData>() };
			});
			foreach (UnityEngine.Object asset in new UnityEngine.Object[] { produceOre, oreDrive })
				GameData.instance.RegisterObject(asset);
		}

		/// <summary>The scene's parts: the objective's checker and, in each entry of the events list, its effects, objective and outcomes.</summary>
		public static void Setup(GameObject managers, GameObject ui)
		{
			managers.GetComponentInChildren<WolrdEventObjectiveManager>(true).gameObject.AddComponent<WorldEventObjectiveCheckerProductGeneration>().supportedEvents =
				new[] { Data<DynamicWorldEventData>("oreDrive") };

			GameObject row = ui.transform.Find("Events/List").GetComponent<DataBindingListLeaf>().elementPrefab.gameObject;
			GameObject effect = EngineLoop.NewPrefab("Effect");
			effect.AddComponent<DataBindingListElement>();
			Tools.Text(effect, "Text", typeof(WorldEventEffectViewModel), nameof(WorldEventEffectViewModel.description));
			Tools.List(row, "Effects", typeof(WorldEventViewModel), nameof(WorldEventViewModel.effects), effect);
			Outcome(row, "Objective", nameof(WorldEventViewModel.objective), typeof(WorldEventObjectiveViewModel), nameof(WorldEventObjectiveViewModel.description), "objective: ");
			Outcome(row, "IfMet", nameof(WorldEventViewModel.positiveResult), typeof(WorldEventResultViewModel), nameof(WorldEventResultViewModel.description), "if met: ");
			Outcome(row, "IfMissed", nameof(WorldEventViewModel.negativeResult), typeof(WorldEventResultViewModel), nameof(WorldEventResultViewModel.description), "if missed: ");
		}

		// A part of a dynamic event's entry, shown where the event has it.
		static void Outcome(GameObject row, string name, string member, System.Type type, string text, string prefix)
		{
			GameObject go = Child(name, row);
			MemberBinding binding = go.AddComponent<MemberBinding>();
			binding.parent = row.GetComponent<DataBinding>();
			binding.member = SerializableFieldPropertyInfo.Get(typeof(WorldEventViewModel).GetProperty(member));
			Tools.Leaf<DataBindingToggleLeaf>(row, typeof(WorldEventViewModel), nameof(WorldEventViewModel.hasResults)).enableDisableTarget = go;
			Tools.Text(go, "Text", type, text, prefix);
		}
	}
}
