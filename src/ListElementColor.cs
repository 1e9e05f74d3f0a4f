/*
 * Colors a list row by its sibling position through VisualController and reapplies the color
 * whenever the row moves.
 */
namespace ProjectAutomata {
    using UnityEngine;
    
    public class ListElementColor : MonoBehaviour
    {
        [SerializeField] private VisualController controller;
        [SerializeField] private Color oddListElementColor;
        [SerializeField] private Color evenListElementColor;

        int siblingIndex;

        private void Awake()
        {
            siblingIndex = UpdateIndex();
        }

        int UpdateIndex()
        {
            int index = transform.GetSiblingIndex();
            // Sibling index 0, the first row, is row one and gets oddListElementColor; index 1
            // gets evenListElementColor, so the color names follow one-based numbering.
            controller.NormalColor = (index % 2) != 0 ? evenListElementColor : oddListElementColor;
            controller.UpdateColors();
            controller.ResetColor();
            return index;
        }

        // Update is called once per frame
        private void Update()
        {
            // Polling the index each frame catches reordering, and comparing with the cached value
            // avoids recoloring when nothing moved.
            if (transform.GetSiblingIndex() != siblingIndex)
                siblingIndex = UpdateIndex();
        }
    }
}
