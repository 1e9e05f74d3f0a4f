/*
 * Draws a raised two-point line from a building to another building or to a world position. It
 * redraws only when the object was inactive or an endpoint changed.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class LogisticEndpointConnectionLine : MonoBehaviour
  {
    private Building _origin;
    private Building _destination;
    private Vector3 _destinationPos;

    public LineRenderer lineRenderer;
    public float lineHeight = 1f;
    public float startOffset = 0.1f;

    public void Show(Building origin, Building destination)
    {
      if (!gameObject.activeSelf || origin != _origin || destination != _destination)
      {
        _origin = origin;
        _destination = destination;
        Show(origin.transform.position, destination.transform.position);
      }
    }

    public void Show(Building origin, Vector3 destinationPos)
    {
      if (!gameObject.activeSelf || origin != _origin || destinationPos != _destinationPos)
      {
        _origin = origin;
        _destination = null;
        _destinationPos = destinationPos;
        Show(origin.transform.position, destinationPos);
      }
    }

    /// <summary>
    /// Example: origin (0,0,0), destination (10,0,0), lineHeight 1 and startOffset 0.1 give the
    /// points (0.1,1,0) and (10,1,0). The start is nudged toward the destination.
    /// </summary>
    private void Show(Vector3 originPos, Vector3 destinationPos)
    {
      gameObject.SetActive(true);
      lineRenderer.positionCount = 2;

      var direction = (destinationPos - originPos).normalized;

      lineRenderer.SetPosition(0, originPos + Vector3.up * lineHeight + direction * startOffset);
      lineRenderer.SetPosition(1, destinationPos + Vector3.up * lineHeight);
    }

    public void Hide()
    {
      // Clearing the cached endpoints, together with deactivating the object, makes the next Show
      // call redraw.
      _destination = null;
      _origin = null;

      gameObject.SetActive(false);
      lineRenderer.positionCount = 0;
    }
  }
}
