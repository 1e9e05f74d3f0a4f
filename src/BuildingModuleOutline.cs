/*
 * Holds a reference to the owning building's outline, which Init sets.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class BuildingModuleOutline : MonoBehaviour
	{
		private BuildingOutline _moduleOwnerOutline;

		public void Init(BuildingOutline ownerOutline)
		{
			_moduleOwnerOutline = ownerOutline;
		}
	}
}
