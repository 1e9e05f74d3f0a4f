/*
 * Declares immutable payload structs for UI events; every field is readonly and set only by the
 * constructor, so a received event cannot be altered.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata.Events {
	/// <summary>
	/// Reports a building panel module being opened, with the panel view model, the module, its
	/// context GameObject and the userSelected flag.
	/// </summary>
	public struct BuildingModuleOpenEvent {
		public readonly BuildingPanelViewModel buildingPanel;
		public readonly BuildingPanelModule module;
		public readonly GameObject moduleContext;
		public readonly bool userSelected;

		public BuildingModuleOpenEvent(
			BuildingPanelViewModel buildingPanel, BuildingPanelModule module, GameObject moduleContext, bool userSelected) {
			this.buildingPanel = buildingPanel;
			this.module = module;
			this.moduleContext = moduleContext;
			this.userSelected = userSelected;
		}
	}

	public struct BuildMenuOpenEvent {
		public readonly ConstructionBarCommand command;
		/// <summary>
		/// readonly fixes only the reference; the list stays mutable and every copy of the event
		/// shares it.
		/// </summary>
		public readonly List<BuildingConstructionBarMenuEntryViewModel> buildings;

		public BuildMenuOpenEvent(ConstructionBarCommand command, List<BuildingConstructionBarMenuEntryViewModel> buildings) {
			this.command = command;
			this.buildings = buildings;
		}
	}

	/// <summary>
	/// This struct and each one after it carries exactly one field.
	/// </summary>
	public struct ConstructionBarBuildingSelectEvent {
		public readonly Building building;

		public ConstructionBarBuildingSelectEvent(Building building) {
			this.building = building;
		}
	}

	public struct ConstructionBarCommandExecuteEvent {
		public readonly ConstructionBarCommand command;

		public ConstructionBarCommandExecuteEvent(ConstructionBarCommand command) {
			this.command = command;
		}
	}

	public struct ContextUIOpenEvent {
		public readonly ContextBasedUI ui;

		public ContextUIOpenEvent(ContextBasedUI ui) {
			this.ui = ui;
		}
	}

	public struct FullscreenPanelOpenEvent {
		public readonly GameObject panelGameObject;

		public FullscreenPanelOpenEvent(GameObject panelGameObject) {
			this.panelGameObject = panelGameObject;
		}
	}

	public struct StateCategorySelectEvent {
		public readonly DataCategory category;

		public StateCategorySelectEvent(DataCategory category) {
			this.category = category;
		}
	}

	public struct UnlockSelectEvent {
		public readonly TechTreeUnlock unlock;

		public UnlockSelectEvent(TechTreeUnlock unlock) {
			this.unlock = unlock;
		}
	}

	/// <summary>
	/// UIOpenedEvent and HideAllWindowsExceptThisEvent carry the same payload, a single
	/// WindowController, and differ only in type.
	/// </summary>
	public struct UIOpenedEvent {
		public readonly WindowController windowController;

		public UIOpenedEvent(WindowController windowController) {
			this.windowController = windowController;
		}
	}

	public struct HideAllWindowsExceptThisEvent {
		public readonly WindowController windowController;

		public HideAllWindowsExceptThisEvent(WindowController windowController) {
			this.windowController = windowController;
		}
	}

	public struct NotificationAddedEvent {
		public readonly Notification notification;

		public NotificationAddedEvent(Notification notification) {
			this.notification = notification;
		}
	}

	public struct ToggleDispatchEvent {
		public readonly bool toggledAll;

		public ToggleDispatchEvent(bool toggledAll) {
			this.toggledAll = toggledAll;
		}
	}

}
