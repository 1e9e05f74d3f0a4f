using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class EfficiencyDropdownItem : MonoBehaviour
    {
        public Toggle toggle;
        public BuildingAnalysisView analysisView;
        public TMP_Dropdown dropdown;
        public TextMeshProUGUI text;
        public VisualController visualController;
        public Color disabledColor;

        // Start is called before the first frame update
        void Start()
        {
            //disable item if built-in efficiency is higher
            var index = transform.GetSiblingIndex() - 1;
            toggle.interactable = analysisView.efficiency.CanSetEfficiencyModifier(index);
            visualController.enabled = toggle.interactable;
            // Only items whose toggle is not interactable get the disabled color.
            if (!toggle.interactable)
                text.color = disabledColor;
        }
    }

}
