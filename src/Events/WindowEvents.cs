namespace ProjectAutomata.Events {
	/// <summary>
	/// Windows hidden by HideAllWindowsExceptThisEvent show again.
	/// </summary>
	public struct ShowAllHiddenWindowsEvent {
	}

	/// <summary>
	/// Clicks on buildings stop opening their panels until AllowBuildingPanelOpeningEvent.
	/// </summary>
	public struct RestrictBuildingPanelOpeningEvent {
	}

	public struct AllowBuildingPanelOpeningEvent {
	}
}
