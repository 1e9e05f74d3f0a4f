using System.Collections.Generic;
using System.Linq;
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
			// The mine pollutes the tiles that it stands on while it works; the O key shows the pollution overlay.
			PolluterBuilding polluter = Data<ProjectAutomata.Building>("mine").gameObject.AddComponent<PolluterBuilding>();
			polluter.pollutionRate = 1f;
			polluter.aiPollutionFactor = 1f;
			polluter._updateRate = 1f;
			polluter.efficiencyFormula = Data<Formula>("pollution");
			foreach (UnityEngine.Object asset in new UnityEngine.Object[] { produceOre, oreDrive, Asset<InputButton>("PollutionOverlay", b => { b.displayName = "Pollution overlay"; b.keys = new[] { new Key { keyCode = KeyCode.O } }; }) })
				GameData.instance.RegisterObject(asset);
		}

		/// <summary>The scene's parts: the objective's checker and, in each entry of the events list, its effects, objective and outcomes.</summary>
		public static void Setup(GameObject managers, GameObject ui)
		{
			managers.GetComponentInChildren<WolrdEventObjectiveManager>(true).gameObject.AddComponent<WorldEventObjectiveCheckerProductGeneration>().supportedEvents =
				new[] { Data<DynamicWorldEventData>("oreDrive") };

			// Pollution computed on the CPU: the game's compute-shader strategy runs its shader on the graphics device, which the stand-in
			// has not, so the scene takes the game's plain strategy, which paints the polluters' tiles into its texture each day.
			PollutionManager pollution = managers.GetComponentInChildren<PollutionManager>(true);
			Object.DestroyImmediate(pollution.pollutionStrategy);
			DummyPollutionStrategy strategy = pollution.gameObject.AddComponent<DummyPollutionStrategy>();
			strategy.polluterColor = Color.red;
			strategy.cleanerColor = Color.clear;
			strategy.noiseOctaves = 1;
			strategy.colorOffset = -1f;
			pollution.pollutionStrategy = strategy;
			// On the camera, which is ready before the overlay manager looks for the overlays.
			GameObject camera = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().First(r => r.name == "Main Camera");
			PollutionOverlay overlay = Child("PollutionOverlay", camera).AddComponent<PollutionOverlay>();
			overlay.overlayId = "pollution";
			overlay._displayName = "Pollution";
			GameScene.Set(overlay, "_toggleButton", Data<InputButton>("PollutionOverlay"));
			overlay.overlaysVolume = overlay.gameObject.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
			overlay.overlaysVolume.profile = ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.PostProcessProfile>();
			overlay.overlaysVolume.profile.settings.Add(ScriptableObject.CreateInstance<PollutionHeatmap>());
			GameObject legend = Child("PollutionLegend", ui);
			legend.AddComponent<DataBindingStaticRoot>().boundObject = overlay;
			Tools.Leaf<DataBindingToggleLeaf>(legend, typeof(MapOverlayBase), nameof(MapOverlayBase.isVisible)).enableDisableTarget = Child("Shown", legend, false);
			Tools.Text(legend.transform.Find("Shown").gameObject, "Name", typeof(MapOverlayBase), nameof(MapOverlayBase.displayName), "Overlay: ");

			GameObject row = ui.transform.Find("Events/List").GetComponent<DataBindingListLeaf>().elementPrefab.gameObject;
			GameObject effect = EngineLoop.NewPrefab("Effect");
			effect.AddComponent<DataBindingListElement>();
			Tools.Text(effect, "Text", typeof(WorldEventEffectViewModel), nameof(WorldEventEffectViewModel.description));
			Tools.List(row, "Effects", typeof(WorldEventViewModel), nameof(WorldEventViewModel.effects), effect);
			Outcome(row, "Objective", nameof(WorldEventViewModel.objective), typeof(WorldEventObjectiveViewModel), nameof(WorldEventObjectiveViewModel.description), "objective: ");
			Outcome(row, "IfMet", nameof(WorldEventViewModel.positiveResult), typeof(WorldEventResultViewModel), nameof(WorldEventResultViewModel.description), "if met: ");
			Outcome(row, "IfMissed", nameof(WorldEventViewModel.negativeResult), typeof(WorldEventResultViewModel), nameof(WorldEventResultViewModel.description), "if missed: ");
		}

		/// <summary>A new game's option row's arrow that steps its value, named after the option (e.g. `NextPOLLUTION`).</summary>
		internal static void NextButton(GameObject row, TMPro.TextMeshProUGUI label, UnityEngine.Events.UnityAction next)
		{
			UnityEngine.UI.Button button = EngineLoop.NewPrefab("Next", row.transform).AddComponent<UnityEngine.UI.Button>();
			button.onClick.AddListener(next);
			NextName name = row.AddComponent<NextName>();
			name.label = label;
			name.button = button.gameObject;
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

	/// <summary>Names an option row's arrow after the option that its label shows, so that a script clicks the arrow of that option.</summary>
	public class NextName : MonoBehaviour
	{
		public TMPro.TextMeshProUGUI label;
		public GameObject button;

		void Update() => button.name = "Next" + label.text.Replace(" ", "");
	}
}
