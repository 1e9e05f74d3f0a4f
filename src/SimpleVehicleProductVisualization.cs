/*
 * Shows one of two objects depending on whether the vehicle carries product, and switches them on
 * each storage change the base reports.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class SimpleVehicleProductVisualization : VehicleProductVisualizationBase
	{
		public GameObject emptyVisualization;
		public GameObject fullVisualization;

		protected override void OnStorageChanged()
		{
			emptyVisualization.SetActive(!isCarryingProduct);
			fullVisualization.SetActive(isCarryingProduct);
		}
	}
}
