/*
 * Shows a world label for a resource site. The label gives the product name in upper case, and the
 * remaining amount unless resources are infinite.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class ResourceSiteLabel : MonoBehaviour
	{
		private ResourceSite resourceSite;

		private bool initialized;

		/// <summary>
		/// The flag makes later calls do nothing, so one component never registers two labels.
		/// </summary>
		public void Initialize(ResourceSite site)
		{
			if (!initialized)
			{
				initialized = true;
				resourceSite = site;
				ManagerBehaviour<ObjectLabelManager>.instance.CreateObjectLabel(base.gameObject, GetLabelText, Vector3.zero, ObjectLabelType.RESOURCE, 25f, false, null);
			}
		}

		/// <summary>
		/// The label manager calls this to get the text, so the amount shown follows mining as it
		/// happens.
		/// </summary>
		private string GetLabelText(GameObject go)
		{
			if (!ManagerBehaviour<GameParametersManager>.instance.difficulty.infiniteResources)
			{
				return (resourceSite.resource.resourceProduct.productName + " - " + resourceSite.resourceAmount).ToUpper();
			}
			return resourceSite.resource.resourceProduct.productName.ToUpper();
		}
	}
}
