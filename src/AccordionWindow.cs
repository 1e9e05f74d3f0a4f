/*
 * Collapses and expands a UI panel: ToggleState flips an open flag and shows or hides an optional
 * child, while Update eases the panel's height each frame toward its starting height or zero.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class AccordionWindow : MonoBehaviour
  {
    public RectTransform rectTransform;
    public bool accordionState;
    public float speed = 0.75f;
    public GameObject disableOnCompacted;

    private float initialHeight;

    public void Start()
    {
      initialHeight = rectTransform.sizeDelta.y;
      accordionState = true;
    }

    public void ToggleState()
    {
      accordionState = !accordionState;
      if(disableOnCompacted != null)
        disableOnCompacted.SetActive(accordionState);
    }

    public void Update()
    {
      var newHeight = accordionState ? initialHeight :  0;
      // Each frame moves the height by the fraction speed of the remaining gap, e.g. with 0.75 a
      // gap of 100 shrinks to 25.
      rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x,
        Mathf.Lerp(rectTransform.sizeDelta.y, newHeight, speed));
    }
  }
}
