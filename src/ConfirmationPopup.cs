/*
 * A confirm/cancel popup that follows a world position on screen while visible and reports the
 * player's choice through popupClosed. Setting refundedAmount also refreshes its formatted
 * currency string. Confirm and Cancel both hide the popup and pass true or false to subscribers.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {
  public class ConfirmationPopup : MonoBehaviour {
    [SerializeField] private RectTransform _popupRect;
    [SerializeField] private float _yOffset;

    private int _refundedAmount;

    public bool visible { get; set; }

    public int refundedAmount {
      get { return _refundedAmount; }
      set {
        _refundedAmount = value;
        refundedAmountUiString = Currency.ToString(_refundedAmount);
      }
    }

    public string refundedAmountUiString { get; private set; }
    public Vector3 targetPosition { get; set; }

    public event Action<bool> popupClosed;

    public void Confirm() {
      Close(true);
    }

    public void Cancel() {
      Close(false);
    }

    private void Close(bool confirmed) {
      // The popup is hidden before the event fires, so handlers already see visible as false.
      visible = false;

      if (popupClosed != null) {
        popupClosed(confirmed);
      }
    }

    private void LateUpdate() {
      if (!_popupRect || !visible) {
        return;
      }

      Camera camera = ManagerBehaviour<CameraManager>.instance.targetCamera;

      Vector2 size = _popupRect.sizeDelta;
      Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(camera, targetPosition);
      // x stays at least half the popup's width from each edge: a 400-wide popup on a 1920-wide
      // screen keeps x between 200 and 1720. y is lifted by _yOffset and kept between 0 and the
      // screen height minus the height and offset.
      screenPoint.x = Mathf.Clamp(screenPoint.x, size.x * 0.5f, Screen.width - size.x * 0.5f);
      screenPoint.y = Mathf.Clamp(screenPoint.y + _yOffset, 0, Screen.height - (size.y + _yOffset));

      Vector2 localPosition;
      RectTransformUtility.ScreenPointToLocalPointInRectangle(
        _popupRect.parent as RectTransform,
        screenPoint,
        null,
        out localPosition
      );
      _popupRect.localPosition = localPosition;
    }
  }
}
