/*
 * Describes a manually assigned transport slot for the visualization. It is active only while both
 * ends exist and the relevant end has not switched to automatic warehouse handling.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata {
  public class ManualTransportVizConnection : ITransportVizConnection {
    private ManualDestinationSlot _slot;
    private List<int> _cachedPath;

    public ManualTransportVizConnection(ManualDestinationSlot slot, bool incoming) {
      _slot = slot;
      isIncoming = incoming;
    }

    public bool isIncoming { get; private set; }

    public bool isActive {
      get {
        return _slot != null
          && _slot.origin != null
          && _slot.destination != null
          && _manualEnabled;
      }
    }

    public List<int> path {
      get {
        // A non-empty road path stays cached and is not fetched again, even if the slot's ends
        // change. A null or empty result is retried on the next read.
        if (_cachedPath == null || _cachedPath.Count == 0) {
          if (_slot.destination != null)
            _slot.destinationManager.transport.TryGetPath(_slot.destination, ConnectivityNetworks.Road, out _cachedPath);
        }
        return _cachedPath;
      }
    }

    public ILogisticsUser origin { get { return isActive ? _slot.origin : null; } }
    public ILogisticsUser destination { get { return isActive ? _slot.destination : null; } }
    public ProductDefinition productDefinition { get { return isActive ? _slot.product : null; } }
    public bool pathForward { get { return !isIncoming; } }

    /// <summary>
    /// Checks the destination for incoming links and the origin for outgoing ones. Manual handling
    /// is off when that end carries the AUTO_WH flag.
    /// </summary>
    private bool _manualEnabled {
      get {
        return !(((isIncoming ? _slot.destination : _slot.origin).options & LogisticsUserOptions.AUTO_WH) == LogisticsUserOptions.AUTO_WH);
      }
    }


  }
}
