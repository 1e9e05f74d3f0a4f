/*
 * Turns an UnlockableModifier into one UI element per modifier value. Assigning a different
 * modifier, label provider or tooltip provider rebuilds the element list with its fixed data:
 * index, position flags, label and tooltip. Each frame, Update refreshes the changing unlocked and
 * selected flags from the modifier.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ProjectAutomata;

public class UnlockableModifierViewModel: MonoBehaviour
{
    UnlockableModifier _modifier;
    IUnlockableModifierValueLabelProvider _labelProvider;
    IUnlockableModifierValueTooltipProvider _tooltipProvider;

    List<UnlockableModifierViewModelElement> _elements = new();

    public UnlockableModifier modifier
    {
        get => _modifier;
        // Assigning the same modifier again does nothing, so elements are rebuilt only on a real
        // change.
        set
        {
            if (_modifier != value)
            {
                _modifier = value;
                ResetElements();
            }
        }
    }

    public IUnlockableModifierValueLabelProvider labelProvider
    {
        get => _labelProvider;
        set
        {
            if (_labelProvider != value)
            {
                _labelProvider = value;
                ResetElements();
            }
        }
    }

    public IUnlockableModifierValueTooltipProvider tooltipProvider
    {
        get => _tooltipProvider;
        set
        {
            if (_tooltipProvider != value)
            {
                _tooltipProvider = value;
                ResetElements();
            }
        }
    }

    public List<UnlockableModifierViewModelElement> elements => _elements;

    public void SetIndex(int index)
    {
        modifier?.SetIndex(index);
    }

    void ResetElements()
    {
        elements.Clear();

        // Without a modifier the list stays empty.
        if (!modifier)
            return;

        var levelValues = modifier.modifierValues;
        for (int index = 0; index < levelValues.Count; index++)
        {
            // With three values, index 0 is first, index 2 last and index 1 middle; a single value
            // is both first and last, so it is never a middle element.
            elements.Add(new()
            {
                index = index,
                isFirstElement = index == 0,
                isLastElement = index == levelValues.Count - 1,
                label = labelProvider?.GetLabel(index),
                tooltip = tooltipProvider?.GetTooltip(index)
            });
        }
    }

    void UpdateElements()
    {
        for (int index = 0; index < elements.Count; index++)
        {
            var element = elements[index];
            // Elements exist only once a modifier has been set, since clearing it empties the
            // list.
            element.unlocked = modifier.IsUnlocked(index);
            element.selected = modifier.modifierValueIndex == index;
        }
    }

    void Update()
    {
        UpdateElements();
    }

    public class UnlockableModifierViewModelElement
    {
        public int index { get; set; }
        public bool isFirstElement { get; set; }
        public bool isLastElement { get; set; }
        public bool isMiddleElement => !isFirstElement && !isLastElement;
        public string label { get; set; }
        public bool unlocked { get; set; }
        public bool selected { get; set; }
        public string tooltip { get; set; }
    }
}
