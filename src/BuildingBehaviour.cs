/*
 * Serves as the base for building sub-components. It gives them access to the Building and to
 * sibling components on the same object through LazyComponentRef fields. Overridable hooks cover
 * preview creation and game-data loading.
 */
using UnityEngine;

namespace ProjectAutomata {
	public class BuildingBehaviour : MonoBehaviour, IGameDataLoadedListener, ICacheDependencyObject {

		LazyComponentRef<Building> _building;
		LazyComponentRef<BuildingLogistics> _logistics;
		LazyComponentRef<BuildingAnalysis> _analysis;
		LazyComponentRef<TechTreeUser> _techTreeUser;
		LazyComponentRef<BuildingTransportManager> _transport;
		LazyComponentRef<IProductStorage> _storage;

		public Building building =>             _building.Get(this);
		public SettlementBase settlement =>     building.settlement;
		public string buildingName =>           building.buildingName;
		public BuildingLogistics logistics =>   _logistics.Get(this);
		public BuildingAnalysis analysis => _analysis.Get(this);
		public TechTreeUser techTreeUser => _techTreeUser.Get(this);
		public BuildingTransportManager transport => _transport.Get(this);
		public IProductStorage          storage => _storage.Get(this);

		/// <summary>
		/// By default behaviours are left out of preview copies; overriding this to false includes
		/// them and makes them receive InitializeAsPreview.
		/// </summary>
		public virtual bool removeOnPreview => true;

		public virtual void InitializeAsPreview(GameObject prefab, Material replaceMaterial = null) {
			
		}

		public virtual void OnGameDataLoaded() {}

		/// <summary>
		/// Only the Building reference is resolved up front; the others are fetched on first use.
		/// </summary>
		public void CacheDependencies() {
			_building.Get(this);
		}
		
	}
}
