/*
 * Destroys a vehicle and leaves particles and a wreck behind. This happens when it touches another
 * VehicleDeath flagged onTriggerEnter, or when FixedUpdate finds no network tile under it for more
 * than 0.15 seconds. Neither cause applies while the vehicle stands on a tile that holds a
 * building. Die runs at most once per component and spreads one level to descendant VehicleDeath
 * components. Components marked isChildOfVehicle skip the tile check and rely on their root to
 * kill them.
 */
using System;
using UnityEngine;
using System.Linq;

namespace ProjectAutomata
{
	public class VehicleDeath : MonoBehaviour 
	{
		[Header("Conditions")]
		public bool noTileUnderVehicle;
		public bool onTriggerEnter;


		[Header("Configuration")]
		public bool isChildOfVehicle;
		public GameObject particleSystem;
		public float particlesLifetime = 2f;

		public GameObject wreck;
		public float wreckLifetime = 45f;

		private LazyComponentRef<Vehicle> _vehicle = new LazyComponentRef<Vehicle>();
		private LazyComponentRef<IMover> _mover = new LazyComponentRef<IMover>();
		private bool isDead;

		public Vehicle vehicle { get { return this._vehicle.Get(this); } }
		public IMover mover { get { return this._mover.Get(this.vehicle); } }

		private bool CanDie()
		{
			return BuildingManager.instance.HasBuilding(Tile.GetIndex(this.transform.position)) == false;
		}

		public void OnTriggerEnter(Collider other)
		{
			if (CanDie() == false) return;

			VehicleDeath otherDeath = other.GetComponent<VehicleDeath>();
			if (otherDeath != null && otherDeath.onTriggerEnter)
			{
				// GetComponentInParent, started at the hit object's parent, finds the nearest
				// VehicleDeath up the hierarchy. This way the whole other vehicle dies, not just
				// the part that was hit.
				VehicleDeath parent = otherDeath.transform.parent != null ? otherDeath.transform.parent.GetComponentInParent<VehicleDeath>() : otherDeath;
				if (parent != null) otherDeath = parent;

				otherDeath.Die(true);
				this.Die();
			}
		}

		public void Die(bool callChilds = true)
		{
			// Both vehicles in a collision call Die on each other, so this flag keeps effects from
			// spawning twice.
			if (this.isDead) return;
			this.isDead = true;
			Debug.Log("Dying! " + this.CanDie() + " - " + this.transform.position + " - " + Tile.GetIndex(this.transform.position));

			if (callChilds)
			{
				var childs = this.GetComponentsInChildren<VehicleDeath>().Where((VehicleDeath v) => { return v != this; }).ToArray();
				for (int i = 0; i < childs.Length; i++)
				{
					// Passing false stops recursion, because GetComponentsInChildren already
					// returned every descendant.
					childs[i].Die(false);
				}
			}

			{
				GameObject go = GameObject.Instantiate(this.particleSystem);
				go.transform.position = this.transform.position;
				go.transform.rotation = this.transform.rotation;
				GameObject.Destroy(go, this.particlesLifetime);

				go = GameObject.Instantiate(this.wreck);
				// transform.right is a unit vector, so the wreck lands one unit to the left or
				// right, chosen at random.
				go.transform.position = this.transform.position + (UnityEngine.Random.value < 0.5f ? 1 : -1) * this.transform.right;
				go.transform.rotation = this.transform.rotation;
				GameObject.Destroy(go, this.wreckLifetime);

				GameObject.Destroy(this.gameObject);
			}
		}

		private float noTileUnderVehicleSince;
		private void TileUnderVehicleCheck()
		{
			IMover mover = this.mover;
			// Inside a tunnel the timer is neither advanced nor reset.
			if (mover.isInTunnel) return;

			int currentTile = mover.currentTileIndex;
			if (this.vehicle.networkManager.At(currentTile) == false)
			{
                // With 0.02-second fixed steps, 7 missing steps add up to 0.14 and 8 to 0.16, so
                // the vehicle dies on the 8th consecutive step.
                noTileUnderVehicleSince += Time.fixedDeltaTime;
            }
			else
			{
				 noTileUnderVehicleSince = 0;
            }

			if (noTileUnderVehicleSince > 0.15f) this.Die();
		}

		public void FixedUpdate()
		{
			if (this.isChildOfVehicle) return;
			if (this.CanDie() == false) return;

            if (noTileUnderVehicle)
				TileUnderVehicleCheck();
		}
	}
}
