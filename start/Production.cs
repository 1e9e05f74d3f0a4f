using System.Collections.Generic;
using System.Reflection;
using ProjectAutomata;
using SVGImporter;
using TMPro;
using UI;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
	/// <summary>
	/// What production reads in the game scene: the icons that a recipe user and a building's requirements put over the building, and
	/// the building panel that a click on a building opens (registered before the base content, whose models resolve them by name):
	/// the panel shows the building's state and the notifications of its requirements, its production module the output, upkeep and
	/// the recipe list, whose entries set the building's recipe.
	/// </summary>
	public static class Production
	{
		public static void Register()
		{
			ProductIcon productIcon = Icon<ProductIcon>("ProductIcon");
			Set(productIcon, "_progressFill", Scenes.Child("Progress", productIcon.gameObject).AddComponent<Image>());
			Set(productIcon, "_disabledFill", Scenes.Child("Disabled", productIcon.gameObject, false).AddComponent<Image>());
			Set(productIcon, "_iconType", OverlayIcon.IconType.Product);
			BuildingRequirementAlertIcon alert = Icon<BuildingRequirementAlertIcon>("AlertIcon");
			Set(alert, "_colors", Scenes.Asset<NotificationPriorityColorPalette>("palette", p => { }));
			GameData.instance.RegisterObject(productIcon);
			GameData.instance.RegisterObject(alert);
			GameData.instance.RegisterObject(Panel());
			GameData.instance.RegisterObject(ProductionModule());
		}

		static ContextBasedUI Panel()
		{
			GameObject panel = EngineLoop.NewPrefab("BuildingPanel");
			panel.AddComponent<RectTransform>();
			ContextBasedUI window = panel.AddComponent<ContextBasedUI>();
			BuildingPanelViewModel view = panel.AddComponent<BuildingPanelViewModel>();
			GameObject content = Scenes.Child("Content", panel);
			view.content = content.AddComponent<RectTransform>();
			view.contentAnimation = content.AddComponent<AnimationSet>();
			view.contentAnimation.animationComponents = new AnimationComponent[0];
			view.buildingLocationToHide = new List<BuildingCategory>();
			panel.AddComponent<DataBindingStaticRoot>().boundObject = view;
			Bound("Enabled", panel, typeof(BuildingPanelViewModel).GetProperty(nameof(BuildingPanelViewModel.buildingEnabled)));
			Bound("Notifications", panel, typeof(BuildingPanelViewModel).GetProperty(nameof(BuildingPanelViewModel.notifications)));
			Scenes.UIButton("ToggleBuilding", panel, view.ToggleBuilding);
			Scenes.UIButton("ClosePanel", panel, view.Close);
			return window;
		}

		static BuildingPanelModule ProductionModule()
		{
			BuildingPanelModule module = Warehouses.Module("Production", 0, typeof(RecipeUser));
			GameObject prefab = module.gameObject;
			RecipeUserUIView view = prefab.AddComponent<RecipeUserUIView>();
			prefab.AddComponent<DataBindingStaticRoot>().boundObject = view;
			Bound("Produced", prefab, typeof(RecipeUserUIView).GetProperty(nameof(RecipeUserUIView.lifetimeProduction)));
			Bound("Upkeep", prefab, typeof(RecipeUserUIView).GetProperty(nameof(RecipeUserUIView.upkeep)));
			Bound("Modules", prefab, typeof(RecipeUserUIView).GetProperty(nameof(RecipeUserUIView.moduleCount)));
			Scenes.UIButton("AddModule", prefab, view.AddModule);

			// The recipe in use with its first ingredient and what the storage holds of it, and the list of the recipes that the building knows.
			GameObject recipes = Scenes.Child("Recipes", prefab);
			UIRecipeListBinding list = recipes.AddComponent<UIRecipeListBinding>();
			RecipeSelection selection = recipes.AddComponent<RecipeSelection>();
			selection.view = view;
			selection.list = list;
			GameObject recipe = Scenes.Child("Recipe", recipes);
			list.recipeViewHelper = recipe.AddComponent<RecipeUIViewHelper>();
			recipe.AddComponent<DataBindingStaticRoot>().boundObject = list.recipeViewHelper;
			foreach (string field in new[] { nameof(RecipeUIViewHelper.recipeName), nameof(RecipeUIViewHelper.ingredient1Name), nameof(RecipeUIViewHelper.ingredient1InStorage), nameof(RecipeUIViewHelper.result1Name), nameof(RecipeUIViewHelper.result1InStorageAmt) })
				Bound(field, recipe, typeof(RecipeUIViewHelper).GetField(field));
			list.setRecipePopup = Scenes.Child("SetRecipePopup", recipes, false);
			Scenes.UIButton("ConfirmRecipe", list.setRecipePopup, list.SetRecipeFromPopup);
			GameObject entries = Scenes.Child("Entries", recipes);
			entries.AddComponent<DataBindingStaticRoot>().boundObject = list;
			DataBindingListLeaf leaf = entries.AddComponent<DataBindingListLeaf>();
			leaf.targetField = SerializableFieldPropertyInfo.Get(typeof(UIRecipeListBinding).GetField(nameof(UIRecipeListBinding.recipes)));
			GameObject entry = Scenes.Child("Entry", entries, false);
			RecipeEntry entryView = entry.AddComponent<RecipeEntry>();
			entryView.element = leaf.elementPrefab = entry.AddComponent<DataBindingListElement>();
			entryView.list = list;
			entryView.label = Scenes.Label("Label", entry);
			return module;
		}

		static void Bound(string name, GameObject parent, MemberInfo member)
		{
			DataBindingTMProTextLeaf leaf = Scenes.Label(name, parent).gameObject.AddComponent<DataBindingTMProTextLeaf>();
			leaf.text = leaf.GetComponent<TextMeshProUGUI>();
			leaf.preConcatText = name + ": ";
			leaf.targetField = member is FieldInfo field ? SerializableFieldPropertyInfo.Get(field) : SerializableFieldPropertyInfo.Get((PropertyInfo)member);
		}

		/// <summary>Hands the panel's building to the recipe list and to the recipe view, as the panel's prefab wires them.</summary>
		class RecipeSelection : MonoBehaviour
		{
			public RecipeUserUIView view;
			public UIRecipeListBinding list;

			void OnEnable()
			{
				Update();
				list.Update();
				list.SetCurrentRecipeToView();
			}

			void Update() => list.building = list.recipeViewHelper.building = view.building;
		}

		/// <summary>An entry of the recipe list, named and labelled after its recipe; a click sets that recipe.</summary>
		class RecipeEntry : MonoBehaviour, IPointerClickHandler
		{
			public DataBindingListElement element;
			public UIRecipeListBinding list;
			public TextMeshProUGUI label;

			UIRecipeListBinding.RecipeListEntry entry => element.element as UIRecipeListBinding.RecipeListEntry;

			void Update()
			{
				if (entry == null) return;
				name = entry.recipe.name;
				label.text = entry.recipe.Title + (entry.isCurrentRecipe ? " (current)" : "");
			}

			public void OnPointerClick(PointerEventData eventData) => list.SetRecipe(entry.recipe);
		}

		/// <summary>
		/// The game scene's parts that production uses: the storage reservations that a recipe user takes for its results; a factory (from the
		/// content, the mods' too) tells when its ingredients are missing, a requirement that has no content model.
		/// </summary>
		public static void Setup(GameObject managers)
		{
			foreach (Building prefab in GameData.instance.GetAssets<Building>())
				if (prefab.GetComponent<Factory>() && !prefab.GetComponent<BuildingRequirementRecipeUserInput>())
				{
					BuildingRequirementRecipeUserInput input = prefab.gameObject.AddComponent<BuildingRequirementRecipeUserInput>();
					input.causesBuildingDeactivation = false;
					input.notification = GameData.instance.GetAsset<NotificationSpecification>("noinput");
				}
			managers.GetComponentInChildren<MoneyManager>(true).upkeepCategory = GameData.instance.GetAsset<MoneyBillCategory>("upkeep");
			if (!managers.GetComponentInChildren<StorageReservationManager>(true))
				Scenes.Child(nameof(StorageReservationManager), managers).AddComponent<StorageReservationManager>();
		}

		static T Icon<T>(string name) where T : OverlayIcon
		{
			GameObject prefab = EngineLoop.NewPrefab(name);
			prefab.AddComponent<RectTransform>();
			T icon = prefab.AddComponent<T>();
			Set(icon, "_iconBackground", Scenes.Child("Background", prefab).AddComponent<SVGImage>());
			Set(icon, "_icon", Scenes.Child("Icon", prefab).AddComponent<SVGImage>());
			Set(icon, "_tracker", prefab.AddComponent<TrackGameObject>());
			return icon;
		}

		static void Set(object o, string field, object value) => GameScene.Set(o, field, value);
	}
}
