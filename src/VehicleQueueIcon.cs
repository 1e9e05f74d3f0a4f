/*
 * Shows a vehicle queue count; the icon appears at one threshold and turns to the critical colour
 * at a higher one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class VehicleQueueIcon : OverlayIcon
    {
        public Graphic graphic;
        
        [FormerlySerializedAs("filledColor")] 
        public Color nonEmptyColor;
        
        [FormerlySerializedAs("fullColor")] 
        public Color criticalColor;
        
        public TMP_Text amountText;

        public int visibleIfAmountQueued = 3;
        public int criticalVehicleAmount = 6;
        
        public void SetVehicleCount(int vehicleCount)
        {
            // With the defaults, 2 vehicles hide the icon and leave colour and text unchanged, 4
            // shows the normal colour, 6 or more shows the critical colour, and counts above 99
            // display as 99.
            Enabled = vehicleCount >= visibleIfAmountQueued;

            if (Enabled)
            {
                graphic.color = vehicleCount < criticalVehicleAmount ? nonEmptyColor : criticalColor;
                amountText.text = Mathf.Clamp(vehicleCount, 0, 99).ToString();
            }
        }
    }
}
