/*
 * Builds a building's display name from a format string and upper-cases it. The format takes %s
 * (settlement name), %r (current recipe name), %n (building type name) and %i (a number per owner
 * and building type). Initialize picks the number and renders the name once. The component is
 * registered for custom updates, and each update re-renders only when the name is marked stale or
 * the recipe has changed. A custom name stops all automatic renaming.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class BuildingNameGenerator : BuildingBehaviour, ICustomUpdateble
	{
		public string nameFormat;

		public bool nameUpToDate;

		[SavegameSerialized]
		public bool usingCustomName;

		[SavegameSerialized]
		[SerializeField]
		private int index;

		private readonly StringBuilder _nameBuilder = new StringBuilder();

		private bool _hasRecipeParameter;

		private RecipeUser _recipeUser;

		private Recipe _recipe;

		public void OnEnable()
		{
			ManagerBehaviour<CustomUpdateManager>.instance.Register((ICustomUpdateble)this);
		}

		public void CustomUpdate()
		{
			this.UpdateBuildingName();
		}

		public void Initialize()
		{
			if (this.nameFormat.Contains("%r"))
			{
				this._hasRecipeParameter = true;
				this._recipeUser = this.GetComponent<RecipeUser>();
				if (!this._recipeUser)
				{
					Debug.LogErrorFormat("Building prefab '{0}' uses the '%r' parameter without having the {1} component.", this.building.prefab.buildingName, typeof(RecipeUser));
					return;
				}
			}
			// A saved positive index is kept, so loading does not renumber the building.
			if (this.index > 0)
			{
				return;
			}
			if (!this.nameFormat.Contains("%i"))
			{
				this.index = -1;
				return;
			}
			// Picks the number just above the first run of consecutive used numbers: for indices
			// [0,1,2,4] the walk stops at 2 because 4 − 2 > 1, which gives 3.
			List<int> next = ListPool<int>.Get();
			foreach (Building item in ManagerBehaviour<BuildingManager>.instance.buildingsList)
			{
				if (this.building.buildingOwner != item.buildingOwner || this.building.prefab != item.prefab || !item.GetComponent<BuildingNameGenerator>())
				{
					continue;
				}
				next.Add(item.GetComponent<BuildingNameGenerator>().index);
			}
			next.Sort();
			int i = 0;
			for (; i < next.Count - 1 && next[i + 1] - next[i] <= 1; i++)
			{
			}
			this.index = next[i] + 1;
			ListPool<int>.Return(next);
			this.UpdateBuildingName();
		}

		public void UpdateBuildingName()
		{
			if (this.usingCustomName)
			{
				return;
			}
			if (this.nameUpToDate && (!this._recipeUser || !(this._recipe != this._recipeUser.currentRecipe)))
			{
				return;
			}
			if ((bool)this._recipeUser)
			{
				this._recipe = this._recipeUser.currentRecipe;
			}
			this._nameBuilder.Length = 0;
			int i = 0;
			// The loop stops one short of the end so the lookahead at i + 1 stays in range; a last
			// character that was not consumed is appended after the loop.
			for (; i < this.nameFormat.Length - 1; i++)
			{
				if (this.nameFormat[i] == '\\' && this.nameFormat[i + 1] == '%')
				{
					i++;
					this._nameBuilder.Append('%');
					continue;
				}
				if (this.nameFormat[i] == '%' && (i == 0 || this.nameFormat[i - 1] != '\\'))
				{
					switch (this.nameFormat[++i])
					{
					case 's':
						this._nameBuilder.Append(this.building.settlement.settlementName);
						break;
					case 'r':
						if ((bool)this._recipe)
						{
							this._nameBuilder.Append(this._recipe.name);
						}
						break;
					case 'n':
						this._nameBuilder.Append(this.building.prefab.buildingName);
						break;
					case 'i':
						if (this.index >= 0)
						{
							this._nameBuilder.Append(this.index.ToString());
						}
						break;
					// An unknown letter after % aborts rendering: the building name stays as it
					// was and nameUpToDate is not set.
					default:
						i--;
						return;
					}
					continue;
				}
				this._nameBuilder.Append(this.nameFormat[i]);
			}
			if (i < this.nameFormat.Length)
			{
				this._nameBuilder.Append(this.nameFormat[i]);
			}
			this.building.buildingName = this._nameBuilder.ToString().ToUpper();
			this.nameUpToDate = true;
		}

		GameObject ICustomUpdateble.gameObject => base.gameObject;

		bool ICustomUpdateble.isActiveAndEnabled => base.isActiveAndEnabled;
	}
}
