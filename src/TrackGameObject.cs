/*
 * Pins a UI label to a world object. Each LateUpdate projects the tracked object's world position
 * to the screen, optionally clamps it inside the screen with an arrow pointing toward the real
 * spot, converts it to the parent's local space and adds an offset that can shrink with zoom. The
 * label's size then follows the camera's orthographic size by one of three scaling rules, and all
 * child graphics are hidden when the camera is zoomed too far out or in fly-by mode. Clicks on the
 * label can be passed on to the tracked object's click handlers, and the label can destroy itself
 * once its target is gone.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata
{
  public class TrackGameObject : MonoBehaviour, IPointerClickHandler
  {
    public enum ScalingType
    {
      X,
      XY,
      XY_STRETCH
    }

    public GameObject trackObject;
    public bool destroyWithTarget = true;
    public Vector3 offset;
    public bool forwardClick;
    public ScalingType scalingType;
    private Graphic[] _graphics;

    private Camera _camera;
    private LockedCameraMode _lockedMode;
    public bool keepOffset;
    public bool keepWithinScreen;

    public RectTransform arrowRect;

    public float minClampOrthographicSize = 20;
    public float maxClampOrthographicSize = 80;
    public float absoluteMinOrthographicSize = 20;
    public float absoluteMaxOrthographicSize = 80;

    public Vector2 margin = Vector2.one;

    private Vector2 lastScreenPos;

    /// <summary>
    /// Every click handler on the tracked object and its children receives the same event; the
    /// pooled list is returned after use.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
      if(!forwardClick)
        return;

      var list = ListPool<IPointerClickHandler>.Get();
      trackObject.GetComponentsInChildren(list);
      foreach(var obj in list)
      {
        obj.OnPointerClick(eventData);
      }
      ListPool<IPointerClickHandler>.Return(list);
    }

    /// <summary>
    /// Camera and locked camera mode are cached here, so CameraManager must be set up before this
    /// component wakes.
    /// </summary>
    private void Awake()
    {
      _graphics = GetComponentsInChildren<Graphic>();
      _camera = ManagerBehaviour<CameraManager>.instance.targetCamera;
      _lockedMode = ManagerBehaviour<CameraManager>.instance.GetCameraMode<LockedCameraMode>(CameraModeType.LOCKED);
    }

    private void LateUpdate()
    {
      // A destroyed or unassigned target removes the label when destroyWithTarget is set;
      // otherwise the label just stops updating.
      if(!trackObject)
      {
        if(destroyWithTarget)
        {
          Destroy(gameObject);
        }

        return;
      }

      if(ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.FLYBY)
      {
        for(int i = 0; i < _graphics.Length; ++i)
        {
          var g = _graphics[i];
          g.enabled = false;
        }
        return;
      }

      RectTransform rectTransform = transform as RectTransform;

      UpdateLabelPosition(rectTransform);

      bool withinCameraRange = UpdateLabelScale(rectTransform);
      // Visibility is re-enabled here each frame, which also undoes the fly-by hiding.
      for (int i = 0; i < _graphics.Length; ++i)
      {
        var g = _graphics[i];
        g.enabled = withinCameraRange;
      }
    }

    private void UpdateLabelPosition(RectTransform rectTransform)
    {
      var worldPos = trackObject.transform.position;
      var uiPos = RectTransformUtility.WorldToScreenPoint(_camera, worldPos);

      // Work is skipped while the target's screen point is unchanged; the raw point, not the
      // clamped one, is stored.
      if(lastScreenPos != uiPos)
      {
        var newUiPos = uiPos;

        if(keepWithinScreen)
        {
          // Half the label size scaled by margin, e.g. width 100 and margin 1 keep the centre
          // between 50 and Screen.width minus 50.
          float x = margin.x * rectTransform.rect.width * 0.5f;
          float y = margin.y * rectTransform.rect.height * 0.5f;

          newUiPos.x = Mathf.Clamp(newUiPos.x, x, Screen.width - x);
          newUiPos.y = Mathf.Clamp(newUiPos.y, y, Screen.height - y);

          if(arrowRect)
          {
            // The arrow shows only when clamping moved the point and is rotated from the clamped
            // position toward the real one.
            bool isOffscreen = !Mathf.Approximately(uiPos.x, newUiPos.x) ||
                               !Mathf.Approximately(uiPos.y, newUiPos.y);
            arrowRect.gameObject.SetActive(isOffscreen);

            if(isOffscreen)
            {
              var diff = uiPos - newUiPos;
              arrowRect.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg);
            }
          }
        }

        // A null camera is passed, so the parent is treated as being in screen space.
        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)rectTransform.parent, newUiPos, null, out var localPos);

        // Unless keepOffset is set, the offset fades to zero as the locked mode's normalized zoom
        // approaches 1.
        var effectiveOffset =
            keepOffset ? (Vector2)offset : Vector2.Lerp(offset, Vector3.zero, _lockedMode.normalizedZoom);

        rectTransform.anchoredPosition = localPos + effectiveOffset;

        lastScreenPos = uiPos;
      }
    }

    private bool UpdateLabelScale(RectTransform rectTransform)
    {
      var currentOrthoSize = _camera.orthographicSize;
      // At or beyond absoluteMaxOrthographicSize the size is left unchanged and the label is
      // hidden.
      var isValidLabel = currentOrthoSize < absoluteMaxOrthographicSize;
      if(!isValidLabel)
        return false;

      var newSize = rectTransform.sizeDelta;

      switch(scalingType)
      {
        case ScalingType.X:
          {
            // Only the height follows the orthographic size, e.g. 10 with a minimum of 20 gives a
            // height of 20.
            newSize = new Vector2(rectTransform.sizeDelta.x, Mathf.Clamp(currentOrthoSize, minClampOrthographicSize, maxClampOrthographicSize));
            break;
          }
        case ScalingType.XY:
          {
            // Strictly inside the range the size is fixed at the minimum; otherwise it is 50 minus
            // twice the orthographic size, e.g. 10 gives 30 by 30.
            if(currentOrthoSize > minClampOrthographicSize && currentOrthoSize < maxClampOrthographicSize)
            {
              newSize = new Vector2(minClampOrthographicSize, minClampOrthographicSize);
            }
            else
            {
              newSize = new Vector2(50 - 2 * currentOrthoSize, 50 - 2 * currentOrthoSize);
            }
            break;
          }
        case ScalingType.XY_STRETCH:
          {
            // Size follows the locked mode's zoom between the two clamp values and is then kept
            // within the absolute limits.
            float normalized = Mathf.Lerp(minClampOrthographicSize, maxClampOrthographicSize, _lockedMode.normalizedZoom);
            normalized = Mathf.Clamp(normalized, absoluteMinOrthographicSize, absoluteMaxOrthographicSize);
            newSize = new Vector2(normalized, normalized);
            break;
          }
      }

      // sizeDelta is written only when the new size actually differs.
      if(!Mathf.Approximately((newSize - rectTransform.sizeDelta).sqrMagnitude, 0))
      {
        rectTransform.sizeDelta = newSize;
      }

      return true;
    }
  }
}
