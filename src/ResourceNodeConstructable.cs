/*
 * Resource node that must finish a construction period before it can be harvested. It counts down
 * whole days on the TimeManager's day-end event and raises OnConstructionCompleted when the count
 * reaches zero. The remaining days are saved in the savegame's spawnTime field.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata {
	public class ResourceNodeConstructable : ResourceNodeDemolishable {

		[Header("Constructable")]
		public GamePeriod constructTime;

		public ConstructionCompletedEvent OnConstructionCompleted;

		/// <summary>
		/// -1 marks an unset count. Loading stores the saved value before base loading calls
		/// Initialize, so Initialize leaves it alone.
		/// </summary>
		private int _constructDays = -1;

		public override bool canBeHarvested => _constructDays <= 0;

		public override void Initialize(int tileIndex) {
			if (_constructDays == -1) {
				_constructDays = constructTime.CountDays();
				ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
			}

			base.Initialize(tileIndex);
		}

		public override void LoadSavegameData(SavegameResourceNodeData data) {
			_constructDays = data.spawnTime;
			if (!canBeHarvested) {
				ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
			}
			
			base.LoadSavegameData(data);
		}

		public override SavegameResourceNodeData GetSaveData() {
			var savegameData = base.GetSaveData();
			savegameData.spawnTime = _constructDays;

			return savegameData;
		}

		private void OnDayEnd(GameDate gd) {
			// A 3-day period becomes harvestable at the end of the third day, when the handler
			// also unsubscribes itself.
			if (--_constructDays <= 0) {
				ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
				OnConstructionCompleted.Invoke(this);
			}
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			if (!canBeHarvested && ManagerBehaviour<TimeManager>.instance) {
				ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
			}
		}
		
		[System.Serializable]
		public class ConstructionCompletedEvent : UnityEvent<ResourceNode> { }
	}
}
