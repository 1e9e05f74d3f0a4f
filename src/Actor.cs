using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class Actor : MonoBehaviour, IActor, IWorldReadyListener, IDemolishAuthorization
	{
		// Inherited from IActor

		public int id { get{ return _id; } protected set{ _id = value; } }
		public string actorName { get{ return _actorName; } set{ _actorName = value; } }
		public Color color { get{ return _color; } set{ _color = value; } }
		public bool infiniteManualDestinations => _infiniteManualDestinations;
		public IAiPlayerPathfinder pathfinder { get; private set; }
		public IActorBuildingCollection buildings => _buildings;
		public IMoneyAgent money => Get<IMoneyAgent>();
		public ITechTreeAgent techTree => Get<ITechTreeAgent>();
		public ITechTreeLogistics techTreeLogistics => Get<ITechTreeLogistics>();
		public IContractsAgent contracts => Get<IContractsAgent>();
		public ILoansAgent loans => Get<ILoansAgent>();
		public IActorModifiers modifiers => Get<IActorModifiers>();
		public IWorldEventAgent worldEvents => Get<IWorldEventAgent>();
		public ILogisticNetworkAgent logisticNetwork => Get<ILogisticNetworkAgent>();

		// Methods

		public IActorComponent Get(Type actorComponentType)
		{
			// Attempt to get the item from the map first
			IActorComponent component;

			// A component not yet in the map is looked up once in the children and cached, so
			// later calls for the same type skip the hierarchy search.
			if (!_componentMap.TryGetValue(actorComponentType, out component))
			{
				// Try to find the item, but only if the actor has it
				component = this.GetComponentInChildren(actorComponentType) as IActorComponent;

				// A miss is not cached, so a component added later can still be found, but every
				// failed lookup repeats the child search.
				if (component == null)
					return null;

				// Add the found item to the map
				_componentMap[actorComponentType] = component;
			}

			// Return what we found
			return component;
		}

		public T Get<T>()
		{
			// The cast through object lets T be any interface type; a missing component gives
			// null, which throws for a value-type T.
			return (T) (object) Get(typeof(T));
		}

		public bool Has(Type actorComponentType)
		{
			// Only reports types already in the map, so it is true for interfaces cached during
			// Awake or for types a Get call has already found, never by searching the children.
			return _componentMap.ContainsKey(actorComponentType);
		}

		public bool Has<T>()
		{
			return Has(typeof(T));
		}

		// Inherited from MonoBehaviour

		/// <summary>
		/// Initializes variables and other expensive stuff that doesn't depend on other actors or the world being ready.
		/// </summary>
		protected virtual void Awake()
		{
			// The building collection is created before components wake, so a component can reach
			// actor.buildings inside OnActorAwake.
			_buildings = InitializeBuildingCollection();

			// Always assume there is exactly one [AiPlayerSharedPathfinder] in the scene
			pathfinder = GameObject.FindObjectOfType<AiPlayerSharedPathfinder>();

			InitializeComponents();
		}

		/// <summary>
		/// Initializes variables and other expensive stuff that depends on other actors or the world being ready.
		/// </summary>
		private void InitializeComponents()
		{
			// Get actor components
			var components = GetComponentsInChildren<IActorComponent>();

			// The map is filled for every component before any OnActorAwake runs, so a component
			// can Get another one in its own wake-up call.
			foreach (var c in components)
			{
				_components.Add(c);
				// Cache by more generic interfaces
				InitializeComponentMap(c.GetType());
			}

			foreach (var c in _components)
				c.OnActorAwake(this);
		}

		private void InitializeComponentMap(Type type)
		{
			Get(type);

			var interfaceComponentType = typeof(IActorComponent);
			// Each component is also cached under every IActorComponent-derived interface it
			// implements, so lookups by interface need no child search; the base interface itself
			// is skipped.
			foreach (Type i in type.GetInterfaces())
			{
				if (interfaceComponentType.IsAssignableFrom(i) && i != interfaceComponentType)
				{
					Get(i);
				}
			}
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual IActorBuildingCollection InitializeBuildingCollection()
		{
			return new ActorBuildingCollection();
		}

		public override string ToString()
		{
			return $"{{ Id: {_id}, Name: '{_actorName}' }}";
		}

		public virtual void Kill()
		{
			// Deregistering before destruction keeps the manager from holding a destroyed actor.
			ActorManager.instance.DeregisterActor(this);
			Destroy(gameObject);
		}

		public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
            // Each component is isolated in its own try block so one failing component does not
            // stop the rest from getting the ready call.
            foreach(var component in _components) {
                try {
                    component.OnWorldBecameReady(isLoadedFromSavegame);
                }
                catch(Exception e) {
                    Debug.LogError($"Error while initializing component {component.GetType()} of {actorName}.");
                    Debug.LogException(e);
                }
            }
        }

		public virtual bool CanDemolishBuilding(IActor actor, Building building)
		{
			// By default only the owning actor may demolish or change its own buildings and
			// network tiles.
			return actor == this;
		}

		public virtual bool CanDemolishNetwork(IActor actor, ConnectivityNetwork network, int tile)
		{
			return actor == this;
		}

		public virtual bool CanChangeTraversability(IActor actor, ConnectivityNetwork network, int tile)
		{
			return CanDemolishNetwork(actor, network, tile);
		}

		// fields

		[SerializeField] private int _id;
		[SavegameSerialized][SerializeField] protected string _actorName;
		[SerializeField] protected Color _color;
		[SerializeField] private bool _infiniteManualDestinations;

		[SavegameSerialized] protected IActorBuildingCollection _buildings;
		private List<IActorComponent> _components = new List<IActorComponent>();
		private Dictionary<Type, IActorComponent> _componentMap = new Dictionary<Type, IActorComponent>();

		[SavegameConstructorParams] protected object[] _constructorParameters = new object[] { };

		public virtual void OnSavegameSerialize() {
		}

		public virtual void OnSavegameDeserialize() {
		}

		public virtual void AfterSavegameLoad()
		{
			// Building references are saved as GUIDs and can only be resolved once the loaded
			// objects exist.
			_buildings.InitializeAfterSavegameLoad();
		}
	}
}
