using System;
using System.Linq;
using System.Reflection;
using ProjectAutomata;
using TMPro;
using UI;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The tools around the game: the camera's input (keys, screen edge, mouse wheel, rotation), the map overlays with their keys and
	/// the map layers panel, the query tool, and the pause menu's way back to the main menu (the main menu that Escape opens in the game).
	/// </summary>
	public static class GameTools
	{
		static InputButton cameraLeft, cameraRight, cameraUp, cameraDown, zoomIn, zoomOut, mouseZoom, rotateLeft, rotateRight, pollutionKey, trafficKey, resourcesKey;

		static InputButton Key(string name, params KeyCode[] keys) => Asset<InputButton>(name, b => { b.displayName = name; b.keys = keys.Select(k => new ProjectAutomata.Key { keyCode = k }).ToArray(); });

		/// <summary>The key bindings of the camera and the overlays, in the game data as the input manager reads them.</summary>
		public static void Register()
		{
			cameraLeft = Key("CameraLeft", KeyCode.A, KeyCode.LeftArrow);
			cameraRight = Key("CameraRight", KeyCode.D, KeyCode.RightArrow);
			cameraUp = Key("CameraUp", KeyCode.W, KeyCode.UpArrow);
			cameraDown = Key("CameraDown", KeyCode.S, KeyCode.DownArrow);
			zoomIn = Key("ZoomIn", KeyCode.PageUp);
			zoomOut = Key("ZoomOut", KeyCode.PageDown);
			rotateLeft = Key("RotateLeft", KeyCode.Q);
			rotateRight = Key("RotateRight", KeyCode.E);
			// The wheel turned up zooms in: the zoom axis grows outwards.
			mouseZoom = Asset<InputButton>("MouseZoom", b => { b.displayName = "Zoom"; b.sensitivity = -10f; b.keys = new[] { new ProjectAutomata.Key { axisType = AxisType.ScrollWheel } }; });
			pollutionKey = Key("PollutionOverlay", KeyCode.P);
			trafficKey = Key("TrafficOverlay", KeyCode.H);
			resourcesKey = Key("ResourcesOverlay", KeyCode.N);
			foreach (InputButton button in new[] { cameraLeft, cameraRight, cameraUp, cameraDown, zoomIn, zoomOut, mouseZoom, rotateLeft, rotateRight, pollutionKey, trafficKey, resourcesKey })
				GameData.instance.RegisterObject(button);
			// Help: a topic shown once the first day has passed, and the help panel's topics.
			HelpCategory help = Asset<HelpCategory>("help", c => c.categoryName = "Help");
			HelpInfo welcome = Asset<HelpInfo>("welcome", i => { i._category = help; i.info = "Move the camera with the keys or at the screen's edge, zoom with the mouse wheel."; i.guid = "welcome"; });
			foreach (ScriptableObject asset in new ScriptableObject[] { help, welcome, Asset<TimePassCondition>("afterthefirstday", c => { c.info = welcome; c.minDaysFromStart = 2; }),
				Asset<HelpTopic>("camera", t => { t.uiOrder = 0; t.title = "Camera"; t.body = "The keys and the screen's edge move the camera, the wheel zooms, Q and E rotate it."; }),
				Asset<HelpTopic>("overlays", t => { t.uiOrder = 1; t.title = "Overlays"; t.body = "P shows the pollution, H the traffic on the roads, N the resources."; }) })
				GameData.instance.RegisterObject(asset);
			Analysis();
		}

		public static void Setup(GameObject camera, GameObject ui)
		{
			Camera(camera, ui);
			Overlays(camera, ui);
			QueryTool(ui);
			Notifications(ui);
			Help(ui);
			RecipeBook(ui);
			ProductionStatistics(ui);
		}

		/// <summary>The locked camera mode's input: the keys and the screen edge move it, the keys and the wheel zoom it, the keys rotate it.</summary>
		static void Camera(GameObject camera, GameObject ui)
		{
			LockedCameraMode locked = camera.GetComponentInChildren<LockedCameraMode>(true);
			CameraKeyboardInputHandler keys = locked.gameObject.AddComponent<CameraKeyboardInputHandler>();
			keys.leftButton = cameraLeft;
			keys.rightButton = cameraRight;
			keys.upButton = cameraUp;
			keys.downButton = cameraDown;
			keys.forwardIsUp = true;
			CameraEdgeScrollingInputHandler edge = locked.gameObject.AddComponent<CameraEdgeScrollingInputHandler>();
			edge.forwardIsUp = true;
			RectTransform area = Child("EdgeScrollArea", ui).AddComponent<RectTransform>();
			area.pivot = Vector2.zero;
			area.sizeDelta = new Vector2(Screen.width, Screen.height);
			Set(edge, "scrollingArea", area);
			Set(edge, "border", new RectOffset(8, 8, 8, 8));
			Set(locked.GetComponent<CameraMovementController>(), "inputHandlers", new CameraMovementInputHandler[] { keys, edge });
			CameraZoomController zoom = locked.GetComponent<CameraZoomController>();
			Set(zoom, "mouseZoomAxis", mouseZoom);
			Set(zoom, "zoomInButton", zoomIn);
			Set(zoom, "zoomOutButton", zoomOut);
			Set(locked.rotationController, "rotateLeftButton", rotateLeft);
			Set(locked.rotationController, "rotateRightButton", rotateRight);
			Set(locked.rotationController, "rotateAudioEvent", Asset<SimpleAudioEvent>("CameraRotate", e => { }));
		}

		/// <summary>
		/// The overlays (pollution over the camera's overlay volume, the road traffic heatmap, resources), found in the scene by the
		/// overlay manager, each with its key; the map layers panel lists them and a click on one switches it.
		/// </summary>
		static void Overlays(GameObject camera, GameObject ui)
		{
			GameObject overlays = Child("OverlayObjects", camera);
			PollutionOverlay pollution = Child("Pollution", overlays).AddComponent<PollutionOverlay>();
			pollution.overlaysVolume = pollution.gameObject.AddComponent<PostProcessVolume>();
			pollution.overlaysVolume.profile = Asset<PostProcessProfile>("Overlays", p => p.settings.Add(ScriptableObject.CreateInstance<PollutionHeatmap>()));
			Overlay(pollution, "pollution", "Pollution", pollutionKey);
			HeatmapOverlay traffic = Child("Traffic", overlays).AddComponent<HeatmapOverlay>();
			traffic.networkName = "Road";
			traffic.originalMaterials = new Material[0];
			traffic.hotColor = Color.red;
			traffic.coldColor = Color.green;
			traffic.alpha = 0.8f;
			Overlay(traffic, "traffic", "Traffic", trafficKey);
			Overlay(Child("Resources", overlays).AddComponent<MapOverlayBase>(), "resources", "Resources", resourcesKey);

			GameObject panel = Child("MapLayers", ui);
			panel.AddComponent<DataBindingStaticRoot>().boundObject = panel.AddComponent<MapLayersUI>();
			GameObject entry = EngineLoop.NewPrefab("Overlay");
			DataBindingListElement element = entry.AddComponent<DataBindingListElement>();
			Tools.Leaf<EntryName>(entry, typeof(MapLayersUI.MapOverlay), "name");
			Tools.Text(entry, "Name", typeof(MapLayersUI.MapOverlay), "name");
			DataBindingToggleLeaf shown = Tools.Leaf<DataBindingToggleLeaf>(entry, typeof(MapLayersUI.MapOverlay), "visible");
			shown.enableDisableTarget = Tools.Part("Shown", entry);
			shown.enableDisableTarget.AddComponent<TextMeshProUGUI>().text = "shown";
			DataBindingInvoker invoker = entry.AddComponent<DataBindingInvoker>();
			invoker.dataBinding = element;
			invoker.method = SerializableMethodInfo.Get(typeof(MapLayersUI.MapOverlay).GetMethod(nameof(MapLayersUI.MapOverlay.Toggle)));
			entry.AddComponent<ClickInvoke>().invoker = invoker;
			List(Tools.Part("OverlayList", panel), typeof(MapLayersUI).GetField(nameof(MapLayersUI.overlays)), element);
		}

		static void Overlay(MapOverlayBase overlay, string id, string displayName, InputButton key)
		{
			overlay.overlayId = id;
			overlay._displayName = displayName;
			Set(overlay, "_toggleButton", key);
		}

		/// <summary>
		/// The query tool: its window (opened by the HUD's Query button or the bar's Query command) shows the title and the figures of what is under the pointer,
		/// which the global query provider picks; the provider's figures are named after its fields.
		/// </summary>
		static void QueryTool(GameObject ui)
		{
			GameObject tool = Child("QueryTool", ui);
			QueryToolUI query = tool.AddComponent<QueryToolUI>();
			GlobalQueryProvider provider = tool.AddComponent<GlobalQueryProvider>();
			provider.generalLocalizations = generalLocalizations;
			provider.queryLocalizations = Asset<QueryLocalizations>("Query", q => { q.notOnMap = "Not on the map"; q.dead = "Dead"; q.working = "Working"; });
			provider.terrainTitle = "Terrain";
			provider.networksTile = "Networks";
			foreach (FieldInfo group in typeof(GlobalQueryProvider).GetFields().Where(f => f.FieldType.DeclaringType == typeof(GlobalQueryProvider)))
			{
				object parameters = Activator.CreateInstance(group.FieldType);
				foreach (FieldInfo parameter in group.FieldType.GetFields().Where(f => f.FieldType == typeof(QueryParameter)))
					parameter.SetValue(parameters, new QueryParameter { _name = char.ToUpper(parameter.Name[0]) + parameter.Name.Substring(1).Replace("Parameters", "").Replace("Parameter", "") });
				group.SetValue(provider, parameters);
			}
			query.window = Child("QueryWindow", tool, false);
			query.window.AddComponent<DataBindingStaticRoot>().boundObject = query;
			Tools.Text(query.window, "Title", typeof(QueryToolUI), nameof(QueryToolUI.currentInfoTile));
			GameObject row = EngineLoop.NewPrefab("QueryParameter");
			row.AddComponent<DataBindingListElement>();
			Tools.Text(row, "Name", typeof(IQueryParameter), "name");
			Tools.Text(row, "Value", typeof(IQueryParameter), "value", " ");
			query.listLeaf = List(Tools.Part("Parameters", query.window), typeof(QueryToolUI).GetField(nameof(QueryToolUI.parameters)), row.GetComponent<DataBindingListElement>());
			// The HUD's Query button makes the bar's Query command's call.
			UIButton("Query", ui.transform.Find("HUD").gameObject, () => Data<ConstructionBarCommand>("Query").Execute(false));
		}

		/// <summary>
		/// The notification list: a category a row (its name and count; a click opens or closes it), and in an open category the
		/// notifications, each with its message and description; a click on one goes to its building, Dismiss removes it.
		/// </summary>
		static void Notifications(GameObject ui)
		{
			GameObject panel = Child("NotificationList", ui);
			NotificationClickHandler clicks = panel.AddComponent<NotificationClickHandler>();
			Set(clicks, "_researchCompletedNotification", GameData.instance.GetAsset<NotificationSpecification>("researchcompleted"));
			NotificationManagerViewModel model = panel.AddComponent<NotificationManagerViewModel>();
			model.colors = ScriptableObject.CreateInstance<NotificationPriorityColorPalette>();
			model.notificationAddedSound = Asset<SimpleAudioEvent>("NotificationAdded", e => { });
			panel.AddComponent<DataBindingStaticRoot>().boundObject = model;

			GameObject notification = EngineLoop.NewPrefab("Notification");
			DataBindingListElement element = notification.AddComponent<DataBindingListElement>();
			Tools.Leaf<EntryName>(notification, typeof(NotificationViewModel), "title");
			Tools.Text(notification, "Message", typeof(NotificationViewModel), "title");
			Tools.Text(notification, "Description", typeof(NotificationViewModel), "description");
			OnClick(notification, element, nameof(NotificationViewModel.HandleClick));
			GameObject dismiss = Tools.Part("Dismiss", notification);
			Tools.Part("Label", dismiss).AddComponent<TextMeshProUGUI>().text = "Dismiss";
			OnClick(dismiss, element, nameof(NotificationViewModel.DismissNotification));

			GameObject category = EngineLoop.NewPrefab("Category");
			category.AddComponent<DataBindingListElement>();
			Tools.Leaf<EntryName>(category, typeof(NotificationCategoryViewModel), "categoryName");
			Tools.Text(category, "Name", typeof(NotificationCategoryViewModel), "categoryName");
			Tools.Text(category, "Count", typeof(NotificationCategoryViewModel), "count");
			ClickOn(category, model, nameof(NotificationManagerViewModel.ToggleCategory));
			DataBindingToggleLeaf expanded = Tools.Leaf<DataBindingToggleLeaf>(category, typeof(NotificationCategoryViewModel), "expanded");
			expanded.enableDisableTarget = Tools.Part("Entries", category);
			Tools.List(expanded.enableDisableTarget, "List", typeof(NotificationCategoryViewModel), "notifications", notification);
			Tools.List(panel, "Categories", typeof(NotificationManagerViewModel), "categories", category);
		}

		/// <summary>
		/// Help: the popup that shows a help topic whose condition is met (Close dismisses it), and the help panel (the HUD's Help button)
		/// that lists the topics; a click on one opens it.
		/// </summary>
		static void Help(GameObject ui)
		{
			GameObject help = Child("HelpInfo", ui);
			HelpInfoViewModel info = help.AddComponent<HelpInfoViewModel>();
			info.openAudioEvent = Asset<SimpleAudioEvent>("HelpOpen", e => { });
			info.context = Child("HelpPopup", help, false);
			help.AddComponent<DataBindingStaticRoot>().boundObject = info;
			Tools.Text(info.context, "Info", typeof(HelpInfoViewModel), nameof(HelpInfoViewModel.infoText));
			UIButton("CloseHelp", info.context, info.Close);

			GameObject panel = Child("HelpPanel", ui, false);
			HelpPanelViewModel topics = panel.AddComponent<HelpPanelViewModel>();
			panel.AddComponent<DataBindingStaticRoot>().boundObject = topics;
			GameObject topic = EngineLoop.NewPrefab("Topic");
			topic.AddComponent<DataBindingListElement>();
			Tools.Leaf<EntryName>(topic, typeof(HelpTopicViewModel), "title");
			Tools.Text(topic, "Title", typeof(HelpTopicViewModel), "title");
			ClickOn(topic, topics, nameof(HelpPanelViewModel.SelectTopic));
			DataBindingToggleLeaf selected = Tools.Leaf<DataBindingToggleLeaf>(topic, typeof(HelpTopicViewModel), "isSelected");
			selected.enableDisableTarget = Tools.Part("Selected", topic);
			Tools.Text(selected.enableDisableTarget, "Body", typeof(HelpTopicViewModel), "body");
			Tools.List(panel, "Topics", typeof(HelpPanelViewModel), "topics", topic);
			UIButton("Help", ui.transform.Find("HUD").gameObject, () => panel.SetActive(!panel.activeSelf));
		}

		/// <summary>
		/// The recipe book (the HUD's Recipes button): the building categories, each with its buildings and their products, and a search
		/// field with its results; a click on a product shows its recipe (its name, days, ingredients and results).
		/// </summary>
		static void RecipeBook(GameObject ui)
		{
			GameObject panel = Child("RecipeBook", ui, false);
			RecipeBookUI book = panel.AddComponent<RecipeBookUI>();
			book.buildingCategories = new[] { "gatherers", "farms", "factories" }.Select(c => GameData.instance.GetAsset<DataCategory>(c)).Where(c => c).ToArray();
			panel.AddComponent<DataBindingStaticRoot>().boundObject = book;
			GameObject search = Tools.Part("Search", panel);
			book.searchField = search.AddComponent<TMP_InputField>();
			book.searchField.textComponent = Tools.Part("Text", search).AddComponent<TextMeshProUGUI>();

			GameObject product = EngineLoop.NewPrefab("Product");
			product.AddComponent<DataBindingListElement>();
			Tools.Leaf<EntryName>(product, typeof(RecipeBookUI.Product), "productName");
			Tools.Text(product, "Name", typeof(RecipeBookUI.Product), "productName");
			ClickOn(product, book, nameof(RecipeBookUI.SelectProduct));
			GameObject building = EngineLoop.NewPrefab("Building");
			building.AddComponent<DataBindingListElement>();
			Tools.Text(building, "Name", typeof(RecipeBookUI.Category), "categoryName");
			List(Tools.Part("Products", building), typeof(RecipeBookUI.Category).GetField(nameof(RecipeBookUI.Category.products)), product.GetComponent<DataBindingListElement>());
			GameObject category = EngineLoop.NewPrefab("Category");
			category.AddComponent<DataBindingListElement>();
			Tools.Leaf<EntryName>(category, typeof(RecipeBookUI.Category), "categoryName");
			Tools.Text(category, "Name", typeof(RecipeBookUI.Category), "categoryName");
			ClickOn(category, book, nameof(RecipeBookUI.ToggleCategory));
			DataBindingToggleLeaf open = Leaf<DataBindingToggleLeaf>(category, typeof(RecipeBookUI.Category).GetField(nameof(RecipeBookUI.Category.isSelected)));
			open.enableDisableTarget = Tools.Part("Buildings", category);
			List(open.enableDisableTarget, typeof(RecipeBookUI.Category).GetField(nameof(RecipeBookUI.Category.subCategories)), building.GetComponent<DataBindingListElement>());
			List(Tools.Part("RecipeCategories", panel), typeof(RecipeBookUI).GetField(nameof(RecipeBookUI.categories)), category.GetComponent<DataBindingListElement>());

			GameObject result = EngineLoop.NewPrefab("SearchResult");
			result.AddComponent<DataBindingListElement>();
			Leaf<EntryName>(result, typeof(RecipeBookUI.SearchResult).GetField(nameof(RecipeBookUI.SearchResult.resultString)));
			GameObject resultText = Tools.Part("Text", result);
			Leaf<DataBindingTMProTextLeaf>(resultText, typeof(RecipeBookUI.SearchResult).GetField(nameof(RecipeBookUI.SearchResult.resultString))).text = resultText.AddComponent<TextMeshProUGUI>();
			UIButton("SelectFirstResult", panel, book.SelectDefaultResult);
			List(Tools.Part("SearchResults", panel), typeof(RecipeBookUI).GetField(nameof(RecipeBookUI.searchResults)), result.GetComponent<DataBindingListElement>());

			// The recipe shows once a product is chosen.
			DataBindingToggleLeaf chosen = Tools.Leaf<DataBindingToggleLeaf>(panel, typeof(RecipeBookUI), nameof(RecipeBookUI.hasCurrentRecipe));
			GameObject recipe = chosen.enableDisableTarget = Tools.Part("Recipe", panel, false);
			book.recipeUi = recipe.AddComponent<RecipeUIViewHelper>();
			recipe.AddComponent<DataBindingStaticRoot>().boundObject = book.recipeUi;
			foreach (string field in new[] { "recipeName", "ingredient1Name", "ingredient2Name", "result1Name", "result1Amt" })
			{
				GameObject label = Tools.Part(field, recipe);
				Leaf<DataBindingTMProTextLeaf>(label, typeof(RecipeUIViewHelper).GetField(field)).text = label.AddComponent<TextMeshProUGUI>();
			}
			Tools.Text(recipe, "Days", typeof(RecipeUIViewHelper), nameof(RecipeUIViewHelper.recipeDaysString), "days: ");
			UIButton("Recipes", ui.transform.Find("HUD").gameObject, () => panel.SetActive(!panel.activeSelf));
		}

		/// <summary>
		/// The building analysis: each producer of the content keeps its figures (the analysis items of data/base/content/tools-analysis-*.json:
		/// units produced, efficiency, upkeep, uptime), which the building panel's Analysis tab shows for the last month and overall; the
		/// panel lists its tabs, and a click on one shows it.
		/// </summary>
		static void Analysis()
		{
			foreach (Building producer in GameData.instance.GetAssets<Building>())
				if (producer.GetComponent<RecipeUser>() && !producer.GetComponent<BuildingAnalysis>())
				{
					producer.gameObject.AddComponent<BuildingAnalysis>();
					Upkeep upkeep = producer.GetComponent<Upkeep>();
					if (!upkeep) continue;
					upkeep.upkeepAnalysisItemDef = GameData.instance.GetAsset<AnalysisItemDefinition>("BuildingUpkeep");
					upkeep.uptimeAnalysisItemDef = GameData.instance.GetAsset<AnalysisItemDefinition>("BuildingUptime");
				}
			BuildingPanelModule module = Warehouses.Module("Analysis", 1, typeof(BuildingAnalysis));
			GameObject prefab = module.gameObject;
			prefab.AddComponent<DataBindingStaticRoot>().boundObject = prefab.AddComponent<BuildingAnalysisUIViewModel>();
			GameObject item = EngineLoop.NewPrefab("AnalysisItem");
			item.AddComponent<DataBindingListElement>();
			Tools.Text(item, "Label", typeof(BuildingAnalysisUIViewModel.AnalysisItem), "label");
			Tools.Text(item, "LastMonth", typeof(BuildingAnalysisUIViewModel.AnalysisItem), "lastMonthStr", "last month: ");
			Tools.Text(item, "Overall", typeof(BuildingAnalysisUIViewModel.AnalysisItem), "overallStr", "overall: ");
			List(Tools.Part("Items", prefab), typeof(BuildingAnalysisUIViewModel).GetField(nameof(BuildingAnalysisUIViewModel.items)), item.GetComponent<DataBindingListElement>());
			GameData.instance.RegisterObject(module);

			// The tab entry lies in the panel, so that a panel's copy clicks into its own view model.
			BuildingPanelViewModel panel = GameData.instance.GetAssets<ContextBasedUI>().Select(u => u.GetComponent<BuildingPanelViewModel>()).First(p => p);
			GameObject tabs = Tools.Part("Tabs", panel.gameObject);
			GameObject tab = Tools.Part("Tab", tabs, false);
			DataBindingListElement element = tab.AddComponent<DataBindingListElement>();
			Tools.Leaf<EntryName>(tab, typeof(BuildingPanelTabViewModel), "name");
			Tools.Text(tab, "Name", typeof(BuildingPanelTabViewModel), "name");
			ClickOn(tab, panel, nameof(BuildingPanelViewModel.SelectTab));
			Tools.Leaf<DataBindingListLeaf>(tabs, typeof(BuildingPanelViewModel), nameof(BuildingPanelViewModel.tabs)).elementPrefab = element;
		}

		/// <summary>
		/// The production statistics (the HUD's Statistics button): the products that the player's buildings make, by category, with the
		/// figures that the production stats tracker keeps for this month or, by the Lifetime button, for the whole game.
		/// </summary>
		static void ProductionStatistics(GameObject ui)
		{
			GameObject panel = Child("ProductionStats", ui, false);
			ProductInfoUIView stats = panel.AddComponent<ProductInfoUIView>();
			stats.allowedCategories = new[] { new ProductionUICategory { dataCategory = GameData.instance.GetAsset<ProductCategory>("products"), selected = true } };
			panel.AddComponent<DataBindingStaticRoot>().boundObject = stats;
			UIButton("ThisMonth", panel, stats.TimeFilterThisMonth);
			UIButton("Lifetime", panel, stats.TimeFilterLifetime);
			GameObject product = EngineLoop.NewPrefab("ProductRow");
			product.AddComponent<DataBindingListElement>();
			Tools.Text(product, "Name", typeof(ProductAnalysisView), nameof(ProductAnalysisView.productName));
			foreach (string[] figure in new[] { new[] { "producedAmount", "produced" }, new[] { "productionCostString", "production cost" }, new[] { "totalCostString", "total cost" },
				new[] { "profitString", "profit" }, new[] { "priceSoldString", "price sold" }, new[] { "markupString", "markup %" } })
				Tools.Text(product, figure[0], typeof(ProductAnalysisView), figure[0], figure[1] + ": ");
			GameObject category = EngineLoop.NewPrefab("ProductCategory");
			category.AddComponent<DataBindingListElement>();
			Tools.Text(category, "Name", typeof(ProductAnalysisViewCollection), "name");
			List(Tools.Part("Products", category), typeof(ProductAnalysisViewCollection).GetField("views"), product.GetComponent<DataBindingListElement>());
			List(Tools.Part("Categories", panel), typeof(ProductInfoUIView).GetField("selectedCollections"), category.GetComponent<DataBindingListElement>());
			UIButton("Statistics", ui.transform.Find("HUD").gameObject, () => panel.SetActive(!panel.activeSelf));
		}

		static void ClickOn(GameObject entry, MonoBehaviour target, string method)
		{
			ClickElement click = entry.AddComponent<ClickElement>();
			click.target = target;
			click.method = method;
		}

		static T Leaf<T>(GameObject go, FieldInfo field) where T : DataBindingLeaf
		{
			T leaf = go.AddComponent<T>();
			leaf.targetField = SerializableFieldPropertyInfo.Get(field);
			return leaf;
		}

		// A click on the object calls the method of the notification it belongs to.
		static void OnClick(GameObject go, DataBindingListElement element, string method)
		{
			DataBindingInvoker invoker = go.AddComponent<DataBindingInvoker>();
			invoker.dataBinding = element;
			invoker.method = SerializableMethodInfo.Get(typeof(NotificationViewModel).GetMethod(method));
			go.AddComponent<ClickInvoke>().invoker = invoker;
		}

		/// <summary>
		/// The menu's Main menu button, which leaves the game for the reloaded main menu once its dialog is confirmed. A menu reloaded
		/// from the game finds the mods loaded already (the first mod loader stays), so it takes the world composition at once.
		/// </summary>
		public static void MainMenuSetup(MainMenu menu)
		{
			menu.dialogs.exitToMainMenu = new MainMenuDialogConfig.DialogConfig { title = "Main menu", body = "Leave the game for the main menu?", option1 = "Yes", option2 = "No" };
			UIButton("ExitToMainMenu", menu.mainMenuWrappedObject, menu.ReturnToMainMenu);
			if (ModLoader.instance == null) return;
			menu.standardComposition = Composition.Standard();
			foreach (DifficultyScreenViewModel screen in menu.GetComponentsInChildren<DifficultyScreenViewModel>(true))
				screen.standardComposition = menu.standardComposition;
		}

		static DataBindingListLeaf List(GameObject go, FieldInfo field, DataBindingListElement element)
		{
			DataBindingListLeaf list = go.AddComponent<DataBindingListLeaf>();
			list.targetField = SerializableFieldPropertyInfo.Get(field);
			list.elementPrefab = element;
			return list;
		}

		// A serialized field that the code keeps private, set as the scene's own data sets it.
		static void Set(object o, string field, object value) => GameScene.Set(o, field, value);
	}

	/// <summary>A click on a list entry hands the entry's value to a view model's method that takes it (a category to open, a topic to show).</summary>
	public class ClickElement : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
	{
		public MonoBehaviour target;
		public string method;

		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
		{
			object element = GetComponent<DataBindingListElement>().element;
			target.GetType().GetMethods().Single(m => m.Name == method && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(element)).Invoke(target, new[] { element });
		}
	}
}
