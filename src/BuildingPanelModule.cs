/*
 * Decides whether a building-panel module applies to a building. IsModuleForBuilding first asks
 * the building's IBuildingPanelModuleValidator components, and the first one that claims this
 * module decides the answer alone. Otherwise the module applies if any type rule or any prefab
 * rule matches. Each rule first requires local-player ownership unless onlyPlayerOwned is cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[LocalizedType]
	public class BuildingPanelModule : MonoBehaviour
	{
		public class ModuleRule
		{
			public bool onlyPlayerOwned = true;

			public virtual bool IsModuleForBuilding(Building building)
			{
				// With onlyPlayerOwned true, a building owned by another player fails every rule.
				return !this.onlyPlayerOwned || building.buildingOwner == Player.localPlayer;
			}
		}

		[Serializable]
		public class ModuleTypeRule : ModuleRule
		{
			public string typeName;
			public bool typeInheritance = true;

			public override bool IsModuleForBuilding(Building building)
			{
				if (!base.IsModuleForBuilding(building)) return false;

				// Because throwOnError is true, a name that cannot be resolved throws instead of
				// returning null. Case is ignored when matching.
				Type type = Type.GetType(this.typeName, true, true);

				// In this mode, any MonoBehaviour of the type, a subclass of it, or an
				// implementation of it matches.
				if (this.typeInheritance)
				{
					foreach (MonoBehaviour behaviour in building.GetComponents<MonoBehaviour>())
					{
						if (type.IsInstanceOfType(behaviour))
						{
							return true;
						}
					}
				}
				else
				{
					Component component = building.GetComponent(type);

					// GetComponent can return a subclass, so the exact type is compared here.
					return component && component.GetType() == type;
				}

				return false;
			}
		}

		[Serializable]
		public class ModulePrefabRule : ModuleRule
		{
			[GameDataObjectProperty(typeof(Building))]
			public Building prefab;

			public override bool IsModuleForBuilding(Building building)
			{
				if (!base.IsModuleForBuilding(building)) return false;

				return building.prefab == this.prefab;
			}
		}

		[FormerlySerializedAs("name")]
		public string moduleName = "My Module";
		public List<ModuleTypeRule> typeRules;
		public List<ModulePrefabRule> prefabRules;
		[GameDataObjectProperty(typeof(HelpInfo))]
		public HelpInfo help;
		public SVGImporter.SVGAsset icon;
		public int uiOrder = 0;

		public virtual bool IsModuleForBuilding(Building building)
		{
			// The list is borrowed from a pool, and the finally block returns it even when a
			// validator's result is returned early.
			var validatorComponents = ListPool<IBuildingPanelModuleValidator>.Get();
			
			try
			{
				building.GetComponents(validatorComponents);

				foreach (var validator in validatorComponents)
				{
					// The first validator that claims this module settles the result, and the rule
					// lists are then never consulted.
					if (!validator.IsValidatorForModule(this)) continue;

					return validator.ValidateModule(this);
				}
			}
			finally
			{
				ListPool<IBuildingPanelModuleValidator>.Return(validatorComponents);
			}   

			// Type rules are checked before prefab rules. With both lists empty, the module does
			// not apply.
			return this.ValidateRules(building, typeRules) || this.ValidateRules(building, prefabRules);
		}

		private bool ValidateRules<T>(Building building, List<T> rules) where T: ModuleRule
		{
			foreach (var rule in rules)
			{
				if (rule.IsModuleForBuilding(building)) return true;
			}

			return false;
		}

		public void ShowHelp ()
		{
			if (this.help)
			{
				ManagerBehaviour<HelpManager>.instance.Show (this.help);
			}
		}
	}
}
