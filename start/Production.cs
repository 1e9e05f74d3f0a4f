using System.Reflection;
using ProjectAutomata;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
	/// <summary>
	/// What production reads in the game scene: the icons that a recipe user and a building's requirements put over the building
	/// (registered before the base content, whose models resolve them by name).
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
			// A settlement is paid the upkeep of the buildings in its region.
			GameObject settlement = Resources.Load<GameObject>("Prototypes/SettlementPrototype");
			if (!settlement.GetComponent<MoneyAgent>()) settlement.AddComponent<MoneyAgent>();
			GameData.instance.RegisterObject(productIcon);
			GameData.instance.RegisterObject(alert);
		}

		/// <summary>The game scene's parts that production uses: the storage reservations that a recipe user takes for its results, the bill category of upkeep.</summary>
		public static void Setup(GameObject managers)
		{
			managers.GetComponentInChildren<MoneyManager>(true).upkeepCategory = GameData.instance.GetAsset<MoneyBillCategory>("upkeep");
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

		static void Set(object o, string field, object value)
		{
			System.Type type = o.GetType();
			while (type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) == null) type = type.BaseType;
			type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).SetValue(o, value);
		}
	}
}
