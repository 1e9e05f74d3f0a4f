/*
 * Opens the vehicle tooltip for the Vehicle on the same GameObject when the element is clicked.
 * RequireComponent keeps that component present.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace ProjectAutomata;
[RequireComponent(typeof(Vehicle))]
public class OpenVehicleTooltip : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
	private LazyComponentRef<Vehicle> _vehicle;
	public Vehicle vehicle => _vehicle.Get(this);
	public void OnPointerClick(PointerEventData eventData)
	{
		VehicleTooltip.Open(vehicle);
	}
}
