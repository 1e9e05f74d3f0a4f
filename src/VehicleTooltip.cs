/*
 * Shows a tooltip for one vehicle next to its screen position. Open enables the single instance
 * and updates it at once; each Update reads origin and destination from the vehicle's active job,
 * resolves their names and settlements, reads the remaining distance and follows the vehicle on
 * screen. The tooltip closes itself when the vehicle has no job data, and the Escape key closes it
 * through a registered handler.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
  public class VehicleTooltipData
  {
    public GameObject origin;
    public GameObject destination;
  }
  public class VehicleTooltip : MonoBehaviour
  {
    public Vector3 offset = new Vector3(0, 30, 0);
    public static VehicleTooltip instance;

    public string originEntity;
    public string originSettlement;
    public string destinationEntity;
    public string destinationSettlement;
    public int destinationDistance;

    public Vehicle vehicle;

    /// <summary>
    /// With no vehicle the count is null, and null &gt; 0 is false.
    /// </summary>
    public bool carriesProduct => vehicle?.productStorage.Count(null) > 0;

    public Product firstProduct => vehicle?.productStorage?.FirstOrDefault();

    private VehicleTooltipData dataReference
    {
      get
      {
        // Null when there is no vehicle or no active job, which makes Update close the tooltip.
        return vehicle?.activeJob?.tooltipData;
      }
    }

    public bool isFollowing
    {
      get
      {
        if (!vehicle)
          return false;

        return ManagerBehaviour<CameraManager>.instance.activeMode.followingObject
          == vehicle.gameObject;
      }
    }

    public static void Open(Vehicle vehicle)
    {
      instance.gameObject.SetActive(true);
      instance.vehicle = vehicle;
      // Updating straight away fills the fields and the position before the tooltip is first
      // drawn.
      instance.Update();
    }

    public void Follow()
    {
      ManagerBehaviour<CameraManager>.instance.Follow(vehicle.gameObject);
    }

    public static void CloseTooltip()
    {
      instance.gameObject.SetActive(false);
    }

    public void _CloseTooltip()
    {
      VehicleTooltip.CloseTooltip();
    }

    private void Awake()
    {
      instance = this;
      _CloseTooltip();

      // The handler reports whether it handled Escape: it returns true only when the tooltip was
      // open and has now been closed.
      ManagerBehaviour<EscapeControl>.instance.RegisterHandler(
          () =>
          {
            if (gameObject.activeSelf)
            {
              VehicleTooltip.CloseTooltip();
              return true;
            }
            return false;
          }, 301);
    }

    private void Update()
    {
      if (dataReference == null)
      {
        CloseTooltip();
        return;
      }

      originEntity = LogisticsHelper.GetEntityName(dataReference.origin);
      originSettlement = LogisticsHelper.GetCityName(dataReference.origin);
      destinationEntity = LogisticsHelper.GetEntityName(dataReference.destination);
      destinationSettlement = LogisticsHelper.GetCityName(dataReference.destination);
      destinationDistance = vehicle.mover.distance;

      // The offset is in screen pixels, 30 above the vehicle by default.
      Vector3 myNewPos = Camera.main.WorldToScreenPoint(vehicle.transform.position) + offset;
      myNewPos.z = 0;
      gameObject.transform.position = myNewPos;
    }
  }
}
