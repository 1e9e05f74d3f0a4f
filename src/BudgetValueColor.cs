/*
 * Colours a text field by its sign: every updateInterval unscaled seconds, so it keeps working
 * while game time is paused, it checks the text for a minus sign and applies the negative or
 * positive colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
  public class BudgetValueColor : MonoBehaviour
  {
    public TextMeshProUGUI textFiled;

    public Color positiveColor;
    public Color negativeColor;

    public float updateInterval;
    private float updateCounter;

    private void Update()
    {
      updateCounter -= Time.unscaledDeltaTime;  
      if(updateCounter < 0)
      {
        textFiled.color = textFiled.text.Contains("-") ? negativeColor : positiveColor;
        updateCounter = updateInterval;
      }

    }
  }
}
