/*
 * Attaches a building to its owner's logistic network and links it by road to the logistic network
 * endpoint that owns its module. Setup runs once, either when the building is built in a ready
 * world or when the world becomes ready. Demolition and owner changes keep the registration with
 * the owner's network agent in step, and destruction removes those event handlers. The component
 * makes no transport requests on its own: callers queue pickups and deliveries through it on two
 * networks, each charged to its own payment handler.
 */
using SVGImporter;
using System;

namespace ProjectAutomata
{
  public class LogisticNetworkUser : 
    TransportManagerUser,
    ITransportRequestValidatorBehaviour,
    ILateWorldReadyListener,
    IBuildingBuiltCallbackReceiver
  {
    /// <summary>
    /// Resolved lazily against this building when the outline property is first read.
    /// </summary>
    private LazyComponentRef<BuildingOutline> _outline;
    public TransportRequestPaymentHandlerBehaviour logisticPaymentHandler;
    public SVGAsset graphIcon;
    public JITVehicleFleet logisticFleet;
    public JITVehicleFleet endpointFleet;

    /// <summary>
    /// The network each fleet travels on comes from that fleet's vehicle prefab, so the fleet
    /// chosen decides which network a request uses.
    /// </summary>
    public NetworkManager logisticNetwork => this.logisticFleet.vehiclePrefab.networkManager;

    public NetworkManager endpointNetwork => this.endpointFleet.vehiclePrefab.networkManager;

    public BuildingOutline outline => this._outline.Get((Building) this.building);

    public int vehicleCapacity => this.logisticFleet.GetVehicleCapacity((ProductDefinition) null);

    public LogisticNetworkEndpoint moduleOwnerEndpoint { get; private set; }

    public void OnBuilt(Building building)
    {
      // A building built before the world is ready is set up once, by OnLateWorldBecameReady.
      if (World.instance.isWorldReady)
        this.Initialize();
    }

    public void OnLateWorldBecameReady(bool isLoadedFromSavegame) => this.Initialize();

    /// <summary>
    /// Runs once, after building in a ready world or when the world (new or loaded) becomes ready,
    /// so subscriptions and the road path are set up whichever way the building comes into being.
    /// </summary>
    private void Initialize()
    {
      this.RegisterUser();
      this.building.onDemolish += new Action<Building, IActor, IActor>(this.OnDemolished);
      this.building.onOwnerChanged += new Action<IActorOwned, IActor, IActor>(this.OnOwnerChanged);
      // The module owner must carry a LogisticNetworkEndpoint. If it does not, an error is logged
      // and no road path is added.
      this.moduleOwnerEndpoint = ((UnityEngine.Component) this.building.module.moduleOwner).GetComponent<LogisticNetworkEndpoint>();
      if ((UnityEngine.Object) this.moduleOwnerEndpoint == (UnityEngine.Object) null)
      {
        UnityEngine.Debug.LogError((object) "Module owner of a logistic network user must be a logistic network endpoint");
      }
      else
      {
        // Adds a road path from this building's transport to the endpoint's logistics. CanProvide
        // and IsConnectedToOwner later check for this path on the endpoint network.
        this.transport.AddPath(this.moduleOwnerEndpoint.logistics, (ConnectivityNetwork) ConnectivityNetworks.Road);
      }
    }

    private void OnDemolished(Building building, IActor demolisher, IActor owner)
    {
      // Deregisters from the network of the owner passed with the event, not from the building's
      // current owner.
      owner.logisticNetwork.DeregisterUser(this);
    }

    private void OnOwnerChanged(IActorOwned building, IActor oldOwner, IActor newOwner)
    {
      // Moves the registration from the old owner's network to the new owner's network.
      oldOwner.logisticNetwork.DeregisterUser(this);
      newOwner.logisticNetwork.RegisterUser(this);
    }

    private void OnDestroy()
    {
      // Removes the handlers that Initialize subscribed.
      this.building.onDemolish -= new Action<Building, IActor, IActor>(this.OnDemolished);
      this.building.onOwnerChanged -= new Action<IActorOwned, IActor, IActor>(this.OnOwnerChanged);
    }

    /// <summary>
    /// Only the building's current owner can discover it, compared by reference.
    /// </summary>
    public bool CanBeDiscovered(IActor owner) => (object) owner == (object) this.building.buildingOwner;

    public bool CanProvide(ProductDefinition def, bool ignoreRequests = true)
    {
      // Both conditions must hold: a path to the endpoint on the endpoint network, and the
      // endpoint itself able to provide the product.
      return this.transport.HasPath(this.moduleOwnerEndpoint.logistics, this.endpointNetwork) && this.moduleOwnerEndpoint.CanProvide(def, ignoreRequests);
    }

    public bool IsConnectedToOwner()
    {
      // The null test comes first, so an endpoint that was never found yields false before any
      // path lookup.
      return (UnityEngine.Object) this.moduleOwnerEndpoint && this.transport.HasPath(this.moduleOwnerEndpoint.logistics, this.endpointNetwork);
    }

    public TransportRequestHandle RequestFromEdnpoint(
      BuildingLogistics destination,
      ProductDefinition product,
      int amount)
    {
      // Pickups run on the endpoint network and are charged to the inherited payment handler.
      return this.transport.EnqueueRequest(TransportRequestType.PICKUP_FROM, this.building.logistics, destination, this.endpointNetwork, product, amount, (ITransportRequestValidatorBehaviour) this, (ITransportRequestPaymentHandlerBehaviour) this.paymentHandler);
    }

    public TransportRequestHandle DeliverToNetwork(
      BuildingLogistics destination,
      ProductDefinition product,
      int amount)
    {
      // Only deliveries into the logistic network use logisticPaymentHandler.
      return this.transport.EnqueueRequest(TransportRequestType.DELIVER_TO, this.building.logistics, destination, this.logisticNetwork, product, amount, (ITransportRequestValidatorBehaviour) this, (ITransportRequestPaymentHandlerBehaviour) this.logisticPaymentHandler);
    }

    public TransportRequestHandle DeliverToEndpoint(
      BuildingLogistics destination,
      ProductDefinition product,
      int amount)
    {
      return this.transport.EnqueueRequest(TransportRequestType.DELIVER_TO, this.building.logistics, destination, this.endpointNetwork, product, amount, (ITransportRequestValidatorBehaviour) this, (ITransportRequestPaymentHandlerBehaviour) this.paymentHandler);
    }

    public bool ValidateRequest(TransportRequestHandle request) => this.ValidateRequestCommon(request);

    /// <summary>
    /// Left empty because requests come only from callers of the three request methods.
    /// </summary>
    protected override void MakeTransportRequests()
    {
    }

    private void RegisterUser()
    {
      ILogisticNetworkAgent logisticNetwork = this.building.GetOwner().logisticNetwork;
      // Registration is skipped while the owner has no network agent or its agent is not ready.
      if (logisticNetwork != null && logisticNetwork.isReady)
        logisticNetwork.RegisterUser(this);
    }
  }
}
