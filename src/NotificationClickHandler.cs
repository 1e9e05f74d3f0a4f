/*
 * Decides what clicking a notification does. The research-completed notification opens the tech
 * tree panel. Any other notification moves the camera to the tile of its target building, if it
 * has one. Afterwards, notifications whose specification has dismissWhenClicked are removed
 * through the manager.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class NotificationClickHandler : MonoBehaviour
  {
    [SerializeField, GameDataObjectProperty(typeof(NotificationSpecification))]
    private NotificationSpecification _researchCompletedNotification;
    [SerializeField]
    private string _techTreePanelId = "Tech Tree";

    public void HandleNotificationClick(Notification notification)
    {
      // Compared by asset reference, so only that exact specification asset takes this branch.
      if (notification.specification == _researchCompletedNotification)
        HandleResearchCompletedNotificationClick();
      else
        HandleGenericNotificationClick(notification);

      if (notification.specification.dismissWhenClicked) {
        NotificationManager.instance.RemoveNotification(notification);
      }
    }

    private void HandleGenericNotificationClick(Notification notification)
    {
      var building = notification.target;
      if (building == null)
        return;

      // The camera is aimed at the tile that holds the building's position.
      var tileIndex = Tile.GetIndex(building.transform.position);
      CameraManager.instance.LookAt(tileIndex);
    }

    private void HandleResearchCompletedNotificationClick()
    {
      FullscreenPanelManager.instance.OpenPanel(_techTreePanelId);
    }
  }
}
