/*
 * Base class whose vehicle property finds the Vehicle component on the same GameObject and caches
 * it.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class VehicleBehaviour : MonoBehaviour 
	{
		public Vehicle vehicle
		{
			get
			{
				if (object.ReferenceEquals(this._vehicle, null)) this._vehicle = this.GetComponent<Vehicle>();
				return this._vehicle;
			}
		}

		private Vehicle _vehicle;
	}
}
