/*
 * Keeps exactly one of its registered tabs selected where possible. Tabs register themselves
 * through AddTab and RemoveTab; clicks arrive through TabClicked, which deselects the old tab
 * before selecting the new one. Update selects the first tab whenever none is selected, so after
 * DeselectCurrent the first tab is selected again on the next frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class TabsController : MonoBehaviour
	{
		[ContextMenu("Select first tab")]
		public void SelectFirstTab()
		{
			// Needs at least one tab; First throws on an empty list.
			this.TabClicked(this.Tabs.First<Tab>());
		}

		public void Awake()
		{
			this.Tabs = new List<Tab>();
		}

		public void Update()
		{
			if (this._currentlySelected == null && this.Tabs.Count > 0)
			{
				this.SelectFirstTab();
			}
		}

		public void AddTab(Tab tab)
		{
			// Only the first StartSelected tab added while nothing is selected becomes current;
			// every other added tab is deselected.
			if (this._currentlySelected == null && tab.StartSelected)
			{
				tab.Selected();
				this._currentlySelected = tab;
			}
			else
			{
				tab.DeSelected();
			}
			this.Tabs.Add(tab);
		}

		public void RemoveTab(Tab tab)
		{
			if (this.Tabs.Contains(tab))
			{
				this.Tabs.Remove(tab);
			}
			// Removing the current tab hands selection to the first remaining tab, or clears it
			// when none remain.
			if (tab == this._currentlySelected)
			{
				if (this.Tabs.Count > 0)
				{
					this.Tabs[0].Selected();
					this._currentlySelected = this.Tabs[0];
				}
				else
				{
					this._currentlySelected = null;
				}
			}
		}

		public void TabClicked(Tab clickedTab)
		{
			if (this._currentlySelected)
			{
				this._currentlySelected.DeSelected();
			}
			this._currentlySelected = clickedTab;
			this._currentlySelected.Selected();
		}

		public void APIDeselectCurrent()
		{
			this.DeselectCurrent();
		}

		/// <summary>
		/// Returns whether a tab was actually deselected.
		/// </summary>
		public bool DeselectCurrent()
		{
			bool result = false;
			if (this._currentlySelected)
			{
				this._currentlySelected.DeSelected();
				result = true;
			}
			this._currentlySelected = null;
			return result;
		}

		public List<Tab> Tabs;

		public Color ActiveBackgroundColor;

		public Color ActiveTextColor;

		public Color DisabledBackgroundColor;

		public Color DisabledTextColor;

		private Tab _currentlySelected;
	}
}
