/*
 * Shows one text tooltip next to a UI element or a world object. OpenTooltip sets text, target and
 * offset on the single instance and enables it; OnEnable hides it through the CanvasGroup, the
 * first Update after that only waits, and later Updates make it visible and reposition it each
 * frame. GetCurrentPosition converts the target to a screen point and ClampPos puts the tooltip
 * above or below that point, pushes it back inside the screen edges and moves and turns the arrow
 * so it still points at the target. The tooltip closes itself once its target is destroyed or
 * inactive.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
  public class SimpleTooltip : MonoBehaviour
  {
    public static SimpleTooltip instance;

    public Transform Context { get; private set; }

    public TextMeshProUGUI Text;

    [SerializeField]
    private RectTransform arrow;

    private Vector3 currentOffset;

    private CanvasGroup groupData;

    /// <summary>
    /// Found on first use and cached in groupData.
    /// </summary>
    private CanvasGroup group
    {
      get
      {
        if (groupData == null)
        {
          groupData = GetComponent<CanvasGroup>();
        }

        return groupData;
      }
    }

    /// <summary>
    /// Does nothing until an instance has run Awake.
    /// </summary>
    public static void OpenTooltip(string text, Transform context, Vector3 offset)
    {
      if (!instance)
        return;

      instance.SetText(text);
      instance.Context = context;
      instance.currentOffset = offset;
      instance.gameObject.SetActive(true);
    }

    public static void CloseTooltip()
    {
      if (instance != null && instance.gameObject != null)
      {
        instance.gameObject.SetActive(false);
      }
    }

    private Vector3 arrowStartPos;
    private Canvas canvasParent;

    private void OnEnable()
    {
      // Alpha stays 0 and the first Update skips positioning, so the tooltip is never shown at its
      // old position for a frame.
      waitFirst = true;
      group.alpha = 0;
    }

    private void Awake()
    {
      // Any second copy destroys itself; the first one is kept across scene loads along with its
      // parent canvas and starts hidden.
      if (instance != null && instance != this)
      {
        Destroy(this.gameObject);
        return;
      }

      instance = this;
      canvasParent = GetComponentInParent<Canvas>();
      DontDestroyOnLoad(canvasParent);
      gameObject.SetActive(false);

      // The arrow's design position is kept as the base that every ClampPos call starts from.
      arrowStartPos = arrow.localPosition;
    }

    bool waitFirst;
    private void Update()
    {
      if (Context == null || !Context.gameObject.activeInHierarchy)
      {
        CloseTooltip();
        return;
      }

      if (waitFirst)
      {
        waitFirst = false;
        return;
      }

      group.alpha = 1;
      transform.position = GetCurrentPosition();
    }

    private Vector3 GetCurrentPosition()
    {
      // A RectTransform target is already in screen space; other targets are projected with the
      // main camera, using their collider's bounds centre when there is a collider.
      if (Context is RectTransform)
      {
        return ClampPos(Context.position + currentOffset);
      }

      Collider targetCollider = Context.GetComponent<Collider>();
      if (targetCollider != null)
      {
        return ClampPos(Camera.main.WorldToScreenPoint(targetCollider.bounds.center + currentOffset));
      }
      else
      {
        return ClampPos(Camera.main.WorldToScreenPoint(Context.transform.position + currentOffset));
      }
    }

    private Vector3 ClampPos(Vector3 p)
    {
      RectTransform rectT = (RectTransform)transform;
      var currentRect = rectT.sizeDelta;

      // Padding beyond the tooltip's own size: half the size of a UI target, or a fixed 20 by 20
      // for a world target.
      if (Context is RectTransform)
      {
        currentRect += ((RectTransform)Context).sizeDelta / 2f;
      }
      else
      {
        currentRect += new Vector2(20, 20);
      }
      var halfSize = currentRect / 2f;
      // True when the gap from the point to the top of the screen exceeds twice the padded height;
      // e.g. with a 1080 screen, point y 900 and padded height 150, 150 < 30 is false, so the
      // tooltip goes below the point and the arrow is raised by the tooltip height and turned 180
      // degrees.
      bool belowTarget = (currentRect.y < (Screen.height - p.y) - currentRect.y);


      Vector3 arrowCurrentPos = arrowStartPos;

      if (belowTarget)
      {
        p.y += (halfSize.y + arrow.sizeDelta.y);
      }
      else
      {
        p.y -= (currentRect.y + arrow.sizeDelta.y);
        arrowCurrentPos.y += rectT.sizeDelta.y;
      }


      float minBorder = p.x - halfSize.x;
      float maxBorder = p.x + halfSize.x;
      // On overflow past the right edge the tooltip moves left by the overflow and the arrow moves
      // right by the same amount, capped at half the width minus two arrow widths; e.g. overflow
      // 40 moves the arrow 40 to the right of its start.
      if (maxBorder > Screen.width)
      {
        float moveAmount = maxBorder - Screen.width;

        p.x -= moveAmount;

        float arrowX = UnityEngine.Mathf.Clamp(arrowStartPos.x + moveAmount,
          -100000,
          halfSize.x - arrow.sizeDelta.x * 2);

        arrowCurrentPos.x = arrowX;
      }
      // The mirror case for the left edge: the tooltip moves right and the arrow moves left,
      // capped at the negative bound.
      if (minBorder < 0)
      {
        minBorder = minBorder * -1;
        p.x += minBorder;

        float arrowX = UnityEngine.Mathf.Clamp(arrowStartPos.x - minBorder,
          -halfSize.x + arrow.sizeDelta.x * 2,
          100000);

        arrowCurrentPos.x = arrowX;
      }

      arrow.localPosition = arrowCurrentPos;
      arrow.localRotation = belowTarget ?
          Quaternion.identity : Quaternion.Euler(0, 0, 180);

      // Depth is dropped so the result is a plain screen position.
      p.z = 0;
      return p;
    }

    public void SetText(string text)
    {
      if (Text != null)
      {
        Text.text = text;
      }
    }
  }
}
