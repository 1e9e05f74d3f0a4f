/*
 * Inspector context-menu actions that copy the configured scroll direction flags or movement type
 * onto every ScrollRect on this object and its children.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectEditorUtils: MonoBehaviour
{

    [Header("Scrollbar flags")]    
    public bool setScrollBarHorizontal = false;
    public bool setScrollBarVertical = false;

    [Header("Movement type")]
    public ScrollRect.MovementType setMovementType = ScrollRect.MovementType.Unrestricted;

    [Header("Config")]
    public bool includeInactiveChilds = true;

    [ContextMenu("Set scrollbar flags")]
    public void ChangeScrollbarFlags()
    {
        // Inactive children are included only when includeInactiveChilds is set.
        var scrolls = GetComponentsInChildren<ScrollRect>(includeInactiveChilds);

        foreach (var scroll in scrolls)
        {
            // These flags enable or disable scrolling along each axis on the ScrollRect rather
            // than adding scrollbars.
            scroll.vertical = setScrollBarVertical;
            scroll.horizontal = setScrollBarHorizontal;
        }
    }

    [ContextMenu("Set movement type")]
    public void ChangeMovementMode()
    {
        var scrolls = GetComponentsInChildren<ScrollRect>(includeInactiveChilds);

        foreach (var scroll in scrolls)
        {
            scroll.movementType = setMovementType;
        }
    }
}
