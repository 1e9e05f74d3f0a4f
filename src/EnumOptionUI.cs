/*
 * Binds an EnumSelectionControl to an integer index option, reporting each selection change to
 * master and treating a getter result of -1 as the first entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class EnumOptionUI : OptionUIBase<int>
    {
        private float _difficultyModifier;

        public EnumSelectionControl selectionControl;
        public Transform dotsTransform;

        protected virtual void Awake()
        {
            // Subscribed in Awake and removed again in OnDestroy, where the check skips
            // unsubscribing when the control is already gone.
            selectionControl.onSelectionChanged += OnSelectionChanged;
        }

        protected virtual void OnDestroy()
        {
            if (selectionControl)
                selectionControl.onSelectionChanged -= OnSelectionChanged;
        }

        private void OnSelectionChanged(int index)
        {
            // Only notifies master, passing this option; the selected index is not copied into
            // value here.
            master.OnChange(this);
        }

        public void DisableDots()
        {
            dotsTransform.gameObject.SetActive(false);
        }

        public void SetEnumValues(string[] values) {
            selectionControl.enumValues = values;
            selectionControl.InitDots();
        }

        public override void UpdateModelFromUI()
        {
            value = selectionControl.value;
        }

        public override void UpdateUIFromModel()
        {
            selectionControl.value = value;
        }

        public override void UpdateModelFromLogic()
        {
            int _value = (int)@get();

            // A getter result of -1 falls back to index 0, so -1 becomes 0 while 2 stays 2.
            value = _value != -1 ? _value : 0;
        }
    }

}
