/*
 * Opens a product selection tooltip anchored to this slot and reports the chosen product through a
 * data binding. StartSelection chooses between an advanced tooltip and a simple one that lists
 * simpleSelections. An optional IProductSelectionSlotCustomBehaviour on the same object, found in
 * Awake, supplies per-product tooltip and enabled functions. The selected product is stored in
 * justSelectedDefinition before invokeOnSelect fires.
 */
using System;
using System.Collections.Generic;
using UI.DataBindings;
using UnityEngine;

namespace ProjectAutomata
{
    public class ProductSelectionSlot : MonoBehaviour
    {
        [Header("Generic leaf set")] 
        public ProductDefinition setDefinition;

        [Header("Selection event and parameter")] 
        public ProductDefinition justSelectedDefinition;
        public DataBindingInvoker invokeOnSelect;

        [Header("Tooltip")]
        public bool isAdvanced;
        public RectTransform anchor;
        
        [Header("Simplified tooltip")]
        public List<ProductDefinition> simpleSelections;

        private IProductSelectionSlotCustomBehaviour _customBehaviour;

        public bool dontOpenIfOnlyOneSelectionAvailable = true;
        public int useAdvancedThreshold = 9;

        public void StartSelection()
        {
            Func<ProductDefinition, string> tooltipFunction = null;
            Func<ProductDefinition, bool> enabledFunction = null;

            // Without a custom behaviour both functions stay null and are passed on as null.
            if (_customBehaviour != null)
            {
                tooltipFunction = _customBehaviour.GetTooltip;
                enabledFunction = _customBehaviour.IsEnabled;
            }
            
            // The advanced tooltip is used when forced, or when the simple list is longer than the
            // threshold; with the default of 9, a list of 10 or more switches over.
            if (isAdvanced || (simpleSelections != null && simpleSelections.Count > useAdvancedThreshold))
            {
                ProductSelectionTooltip.OpenAdvanced(
                    OnProductSelected,
                    anchor,
                    tooltipFunction,
                    enabledFunction);
            }
            else if(simpleSelections != null)
            {
                // With the default flag, a list of zero or one entries opens nothing; when
                // simpleSelections is null and advanced is not chosen, nothing opens either.
                if (dontOpenIfOnlyOneSelectionAvailable && simpleSelections.Count <= 1)
                {
                    return;
                }
                
                ProductSelectionTooltip.OpenSimple(
                    simpleSelections.ToArray(),
                    OnProductSelected,
                    anchor,
                    tooltipFunction,
                    enabledFunction);
            }
        }

        private void OnProductSelected(ProductDefinition product)
        {
            // Stored before the invoke, so bindings it triggers read the new selection.
            justSelectedDefinition = product;
            
            invokeOnSelect.Invoke();   
        }

        private void Awake()
        {
            // Looked up once; a custom behaviour added later is not picked up.
            _customBehaviour = GetComponent<IProductSelectionSlotCustomBehaviour>();
        }
    }
}
