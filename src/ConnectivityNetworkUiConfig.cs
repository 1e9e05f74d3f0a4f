/*
 * An asset that describes how a connectivity network appears in the UI. It holds the name used to
 * find the live network, a sort order, tier lists for plain, bridge and tunnel pieces, and one-way
 * settings for each of those three kinds.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {
  [CreateAssetMenu(menuName = "Rise of Industry/Networks")]
  public class ConnectivityNetworkUiConfig : ScriptableObject {
    [NonLocalizedField]
    public string networkName;

    public int uiOrder;

    public TierConfig[] tiers;
    public TierConfig[] bridgeTiers;
    public TierConfig[] tunnelTiers;

    public OneWayConfig oneWay;
    public OneWayConfig oneWayBridges;
    public OneWayConfig oneWayTunnels;

    /// <summary>
    /// Looked up by networkName on every read, so the name must match a network known to
    /// ConnectivityNetworkManager, and the manager must exist.
    /// </summary>
    public ConnectivityNetwork network {
      get { return ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(networkName); }
    }

    [Serializable, LocalizedType]
    public class TierConfig {
      public string displayName;
      public Sprite uiTileImage;
      public Sprite lockedUiTileImage;
      public int tier;
      public double cost;

      public string description;
    }

    [Serializable, LocalizedType]
    public class OneWayConfig {
      public bool enabled;
      public string displayName;

      [TextArea]
      public string description;

      public Sprite image;
      public Sprite imageLocked;

      [GameDataObjectProperty(typeof(TechTreeUnlock))]
      public TechTreeUnlock unlock;
    }
  }
}
