/*
 * Describes one automatic-warehouse transport link between a warehouse and one client, for one
 * product, for the transport visualization. The constructor fixes the origin, destination and
 * warehouse operation once, from which side is the warehouse and from the direction. isActive
 * re-checks the client's AUTO_WH option and the warehouse's acceptance on every read. path asks
 * the client for its route on every read, so the getters follow current game state rather than a
 * snapshot.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata {
  public class AutoTransportVizConnection : ITransportVizConnection {
    private ILogisticsUser _origin;
    private ILogisticsUser _destination;
    private Warehouse _warehouse;
    private IWarehouseClient _client;
    private ProductDefinition _product;
    private bool _incoming;
    private List<int> _path;
    private Warehouse.Operation _operation;
    private bool _isWarehouse;

    public AutoTransportVizConnection(Warehouse warehouse, IWarehouseClient client, ProductDefinition product, bool incoming, bool isWarehouse) {
      _isWarehouse = isWarehouse;
      _warehouse = warehouse;
      _client = client;
      _product = product;
      _incoming = incoming;
      // Seen from a warehouse, incoming means client to warehouse, a PUSH. Seen from a client,
      // incoming means warehouse to client, a PULL.
      if (isWarehouse) {
        _origin = _incoming ? _client.logistics : _warehouse.logistics;
        _destination = _incoming ? _warehouse.logistics : _client.logistics;
        _operation = _incoming ? Warehouse.Operation.PUSH : Warehouse.Operation.PULL;
      }
      else {
        _origin = _incoming ? _warehouse.logistics : _client.logistics;
        _destination = _incoming ? _client.logistics : _warehouse.logistics;
        _operation = _incoming ? Warehouse.Operation.PULL : Warehouse.Operation.PUSH;
      }
    }
    
    public bool isIncoming { get { return _incoming; } }

    public bool isActive { get {
        return _warehouse != null
          && _client != null
          && (_client.logistics.options & LogisticsUserOptions.AUTO_WH) == LogisticsUserOptions.AUTO_WH
          && _warehouse.Accepts(_client.building, _product, _operation, Warehouse.AutoWhOperationValidation.IGNORE_TRANSPORT_PRIORITY);
      }
    }

    public List<int> path { get {
        if (!isActive) return null;
        // The route runs from origin to destination. For example, a warehouse view with incoming
        // true makes the comparison false, so it asks for the path to the warehouse, the
        // destination here.
        if (_warehouse && _client != null)
          if (_isWarehouse != isIncoming)
            _client?.TryGetPathFromWarehouse(out _path);
          else
            _client?.TryGetPathToWarehouse(out _path);
        return _path;
      }
    }

    /// <summary>
    /// When the link is inactive, both ends read as null while the product stays readable.
    /// </summary>
    public ILogisticsUser origin { get { return isActive ? _origin : null; } }
    public ILogisticsUser destination { get { return isActive ? _destination : null; } }
    public ProductDefinition productDefinition { get { return _product; } }
    public bool pathForward { get { return !_incoming; } }

  }
}
