/*
 * Gives a settlement's town center its panel shortcuts and ambience sound. The contracts tab opens
 * directly, while the advancement tab opens only when the local player holds the region's permit
 * and the settlement is advancing. Ambience is taken from the settlement type once the world is
 * ready.
 */
using UnityEngine;


namespace ProjectAutomata
{
	public class TownCenter : BuildingBehaviour, ILateWorldReadyListener, IBuildingPanelModuleValidator
	{
		[GameDataObjectProperty(typeof(BuildingPanelModule))]
		public BuildingPanelModule contractsModule;

		[GameDataObjectProperty(typeof(BuildingPanelModule))]
		public BuildingPanelModule advancementModule;

		public ProximityBasedAudioSource audioSource;

		public void OpenBuildingPanelContractsTab()
		{
			BuildingPanelHelper.OpenBuildingPanel(building, contractsModule);
		}

		public void OpenBuildingPanelAdvancementTab()
		{
			if (ValidateModule(advancementModule))
			{
				BuildingPanelHelper.OpenBuildingPanel(building, advancementModule);
			}
		}

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			audioSource.audioEvent = building.settlement.type.settlementAmbianceSounds;
		}

		public bool IsValidatorForModule(BuildingPanelModule module)
		{
			return module == advancementModule;
		}

		public bool ValidateModule(BuildingPanelModule module)
		{
			var permitOwner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(building.region);
			// The check is by reference, so only the local player instance passes.
			var ownerIsLocalPlayer = ReferenceEquals(permitOwner, Player.localPlayer);

			return ownerIsLocalPlayer && settlement.advancement.isAdvancing;
		}
	}
}
