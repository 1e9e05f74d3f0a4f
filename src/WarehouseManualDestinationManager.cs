/*
 * Manual destination manager for a modular warehouse: each module carrying a
 * ManualDestinationSource becomes a source, added when the module is built and removed when it is
 * removed. Existing modules are registered after a savegame load or, for a new world, when the
 * world becomes ready.
 */
using System.Collections.Generic;

namespace ProjectAutomata;

[SavegameEntityComponent(SavegameHandling.EntityComponentOwnedByEntityOrSettlementPrefab, SavegameHandling.EntityComponentOwnedByEntityOrSettlementPrefab)]
public class WarehouseManualDestinationManager : ManualDestinationManager
{
	[UnityEngine.SerializeField]
	private SVGImporter.SVGAsset _graphIcon;

	public override SVGImporter.SVGAsset graphIcon => _graphIcon;

	private void OnModuleBuilt(Module module)
	{
		// The module is cast to a Unity Component to look up the source on the same object;
		// modules without one are ignored.
		ManualDestinationSource component = ((UnityEngine.Component)(object)module).GetComponent<ManualDestinationSource>();
		if ((bool)component)
		{
			AddSource(component);
		}
	}

	private void OnModuleRemove(Module module)
	{
		ManualDestinationSource component = ((UnityEngine.Component)(object)module).GetComponent<ManualDestinationSource>();
		if ((bool)component)
		{
			RemoveSource(component);
		}
	}

	private void LoadAllSources()
	{
		foreach (Module module in base.building.moduleOwner.modules)
		{
			ManualDestinationSource component = ((UnityEngine.Component)(object)module).GetComponent<ManualDestinationSource>();
			if ((bool)component)
			{
				AddSource(component);
			}
		}
	}

	protected override void Awake()
	{
		base.building.moduleOwner.onModuleBuilt += OnModuleBuilt;
		base.building.moduleOwner.onModuleRemoved += OnModuleRemove;
		base.Awake();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The module owner may already be gone during teardown, so handlers are detached only
		// while it still exists.
		if ((bool)base.building.moduleOwner)
		{
			base.building.moduleOwner.onModuleBuilt -= OnModuleBuilt;
			base.building.moduleOwner.onModuleRemoved -= OnModuleRemove;
		}
	}

	public override List<ManualDestinationSource> GetSourcePrefabs(List<ManualDestinationSource> pre = null)
	{
		ListPool<ManualDestinationSource>.GetIfNull(ref pre);
		// Source prefabs are listed only for multi-module owners; otherwise the list comes back
		// with nothing added.
		MultiModuleOwner multiModuleOwner = base.building.moduleOwner as MultiModuleOwner;
		if ((bool)multiModuleOwner)
		{
			foreach (MultiModuleOwner.ModulePrefab prefab in multiModuleOwner.prefabs)
			{
				ManualDestinationSource component = ((UnityEngine.Component)(object)prefab.prefab).GetComponent<ManualDestinationSource>();
				if ((bool)component)
				{
					pre.Add(component);
				}
			}
		}
		return pre;
	}

	public override void AfterSavegameLoad()
	{
		LoadAllSources();
		base.AfterSavegameLoad();
	}

	public override void OnWorldBecameReady(bool isLoadedFromSavegame)
	{
		// Sources for loaded games come from AfterSavegameLoad; this branch covers new worlds.
		if (!isLoadedFromSavegame)
		{
			LoadAllSources();
		}
		base.OnWorldBecameReady(isLoadedFromSavegame);
	}
}
