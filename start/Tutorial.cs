using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.Events;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The career's tutorial: the main menu's way into it (the game modes view's `Tutorial` shows the tutorials screen, TutorialUI
	/// with one category, `Getting started`, whose entries start a tutorial through MainMenu.StartTutorial); the tutorial asset with
	/// its steps, objectives and world data (no content model makes them), whose world the tutorial composition imports; and in the
	/// game scene the tutorial panel (TutorialViewModel: the step's number, text and objectives, `Next` for a step without
	/// objectives, `EndTutorial` at the end), which the tutorial manager shows once it is active. The buildings carry the tutorial's
	/// placement restriction (data/base/content/tutorial-placement.json), so that the player builds only where the step says.
	/// </summary>
	public static class Tutorials
	{
		// The tutorial's world, 256 tiles a side (MainMenu.StartTutorial), comes from its world data: flat grass, one region, so its
		// places are fixed: the headquarters, the road along their north side, the ore harvester hub at the road's west end and its
		// harvester north of it.
		const int Size = 256;
		public static readonly (int x, int y) headquarters = (128, 128), roadFrom = (125, 131), roadTo = (133, 131), hub = (124, 131), harvester = (124, 134);

		static T Objective<T>(string name, string description, int tile, System.Action<T> set) where T : TutorialObjective => Asset<T>(name, o =>
		{
			o.description = description;
			o.visibleInTutorialUI = true;
			o.camera = new TutorialObjective.CameraParameters { moveToTargetTile = true, immediateMovement = true, targetTile = tile };
			set(o);
		});

		static TutorialStep Step(string name, string description, params TutorialObjective[] objectives) =>
			Asset<TutorialStep>(name, s => { s.description = description; s.objectives = objectives; });

		/// <summary>The first tutorial: a welcome, the headquarters, a road, a harvester with its hub, and the end.</summary>
		static ProjectAutomata.Tutorial Basics()
		{
			int hq = headquarters.x + headquarters.y * Size, hubTile = hub.x + hub.y * Size, harvesterTile = harvester.x + harvester.y * Size;
			return Asset<ProjectAutomata.Tutorial>("basics", t =>
			{
				t.tutorialName = "Basics";
				t.aiPlayerCount = 0;
				t.worldData = Asset<WorldData>("basicsworld", w =>
				{
					// Heights a tile corner, at the water level (land); the water bits (two a tile) and biomes a tile.
					w.height = Enumerable.Repeat(WorldWater.WaterLevel, (Size + 1) * (Size + 1)).ToArray();
					w.water = new uint[Size * Size * 2 / 32];
					w.biomes = Enumerable.Repeat((byte)Biome.Grass, Size * Size).ToArray();
					w.regions = new[] { new WorldData.ExportedRegion { center = Size / 2 + Size / 2 * Size, tiles = Enumerable.Range(0, Size * Size).ToArray(),
						permit = Data<PermitType>("full"), sites = new WorldData.ExportedResourceSite[0] } };
				});
				t._tutorialStat = Asset<Stat>("tutorialbasics", s => { });
				t.steps = new[]
				{
					Step("welcome", "Welcome! Your company starts here. Click Next."),
					Step("hq", "Every company needs its headquarters.", Objective<BuildBuildingTutorialObjective>("placehq", "Place the headquarters on the marked place", hq, o =>
						{ o.building = Data<ProjectAutomata.Building>("headquarters"); o.tile = hq; o.deactivateBuildModeOnCompleted = true; })),
					Step("road", "Trucks drive on roads.", Objective<PlacePathTutorialObjective>("buildroad", "Build a road along the marked way", roadFrom.x + roadFrom.y * Size, o =>
						{
							o.network = Data<ConnectivityNetwork>("Road");
							o.pathFrom = roadFrom.x + roadFrom.y * Size;
							o.pathTo = roadTo.x + roadTo.y * Size;
							// The content's road has the three layers of its model; the way is previewed on its preview layer.
							o.previewLayerName = "Preview";
						})),
					Step("harvest", "Gatherers bring in raw materials: a hub, and a harvester beside it.",
						Objective<BuildBuildingTutorialObjective>("placehub", "Build an ore harvester hub on the marked place", hubTile, o =>
							{ o.building = Data<ProjectAutomata.Building>("orehub"); o.tile = hubTile; o.direction = Direction.West; }),
						Objective<BuildBuildingTutorialObjective>("placeharvester", "Build its harvester on the marked place", harvesterTile, o =>
							{ o.building = Data<ProjectAutomata.Building>("oreharvester"); o.tile = harvesterTile; o.direction = Direction.West; o.deactivateBuildModeOnCompleted = true; })),
					Step("done", "Well done: you have finished the tutorial."),
				};
			});
		}

		/// <summary>The tutorials screen in the game modes view, and the tutorials with their world composition once the content is read.</summary>
		public static void MainMenuSetup(MainMenu menu, ModLoader modLoader)
		{
			GameObject modesView = menu.mainNavigation.menu[(int)MainMenu.ViewId.GAME_MODES].content[0];
			GameObject screen = Child("Tutorials", modesView, false);
			TutorialUI view = screen.AddComponent<TutorialUI>();
			GameObject content = Child("GettingStartedContent", screen, false);
			view.categories = new[] { new TutorialUI.TutorialCategory { content = content, activeButton = Child("GettingStartedOpen", screen, false),
				inactiveButton = UIButton("Getting started", screen, () => view.OpenCategory(0)).gameObject, sections = new TutorialUI.CategorySection[0] } };
			UIButton("Tutorial", modesView, () => screen.SetActive(true));
			modLoader.onContentLoaded.AddListener(() =>
			{
				menu.tutorialComposition = EngineLoop.NewPrefab("TutorialComposition");
				menu.tutorialComposition.AddComponent<WGComposition>();
				menu.tutorialComposition.AddComponent<TutorialWorldDataProvider>();
				menu.tutorialComposition.AddComponent<WGImportTerrain>();
				menu.tutorialComposition.AddComponent<WGWorldFinish>().queue = 1;
				menu.tutorialComposition.AddComponent<WGImportWorld>().queue = 2;
				menu.tutorials = new List<ProjectAutomata.Tutorial> { Basics() };
				for (int i = 0; i < menu.tutorials.Count; i++)
				{
					int index = i;
					UIButton(menu.tutorials[i].tutorialName, content, () => menu.StartTutorial(index));
				}
				// The buildings carry the tutorial's placement restriction, which lets every placement pass outside a tutorial.
				BuildingPlacementRestriction restriction = Data<BuildingPlacementRestriction>("tutorialplacement");
				foreach (BuildingPlacementValidator validator in GameData.instance.GetAssets<ProjectAutomata.Building>().Select(b => b.GetComponent<BuildingPlacementValidator>()))
					if (validator && !validator.restrictions.Contains(restriction))
						validator.restrictions = validator.restrictions.Append(restriction).ToArray();
			});
		}

		/// <summary>The tutorial manager's parts and the tutorial panel, shown when the manager becomes active.</summary>
		public static void Setup(GameObject managers, GameObject ui)
		{
			TutorialManager manager = managers.GetComponentInChildren<TutorialManager>(true);
			GameScene.Set(manager, "_targetIndicatorManager", Child("TargetIndicators", ui).AddComponent<TargetIndicatorManager>());
			GameScene.Set(manager, "_previewMaterial", new Material((Shader)null) { name = "TutorialPreview" });
			GameObject panel = Child("Tutorial", ui, false);
			TutorialViewModel view = panel.AddComponent<TutorialViewModel>();
			panel.AddComponent<DataBindingStaticRoot>().boundObject = view;
			Tools.Text(panel, "Step", typeof(TutorialViewModel), nameof(TutorialViewModel.stepNumber), "Step ");
			Tools.Text(panel, "Text", typeof(TutorialViewModel), nameof(TutorialViewModel.stepDescription));
			GameObject objective = EngineLoop.NewPrefab("Objective");
			objective.AddComponent<DataBindingListElement>();
			Tools.Text(objective, "Text", typeof(TutorialObjectiveViewModel), nameof(TutorialObjectiveViewModel.objectiveDescription));
			GameObject done = Tools.Part("Done", objective, false);
			Tools.Part("Label", done).AddComponent<TMPro.TextMeshProUGUI>().text = "Done";
			Tools.Leaf<DataBindingToggleLeaf>(objective, typeof(TutorialObjectiveViewModel), nameof(TutorialObjectiveViewModel.isCompleted)).enableDisableTarget = done;
			Tools.List(panel, "Objectives", typeof(TutorialViewModel), nameof(TutorialViewModel.objectives), objective);
			// Next for a step without objectives; at the end, back to the main menu.
			foreach ((string button, string shown, UnityAction click) in new (string, string, UnityAction)[] {
				("Next", nameof(TutorialViewModel.nextButtonVisible), view.Next), ("EndTutorial", nameof(TutorialViewModel.tutorialCompleted), view.EndTutorial) })
			{
				GameObject holder = Child(button + "Shown", panel);
				Tools.Button(holder, button, click);
				Tools.Leaf<DataBindingToggleLeaf>(holder, typeof(TutorialViewModel), shown).enableDisableTarget = holder.transform.GetChild(0).gameObject;
			}
			UnityEvent activated = new UnityEvent();
			activated.AddListener(() => panel.SetActive(true));
			GameScene.Set(manager, "_onActivated", activated);
		}
	}
}
