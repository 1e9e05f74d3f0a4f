using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata
{
    /// <summary>
    /// Each option keeps a model value between the widget (UI) and the backend (logic). The four
    /// Update methods move that value in one direction each.
    /// </summary>
    public abstract class OptionUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("UI Refs")]
        public TextMeshProUGUI label;  // Text label which displays the option name
        /// <summary>
        /// The OptionsUI which managers the current tab UI
        /// </summary>
        public OptionsUI master;
        // A delegate which returns the value of a getter function
        protected Getter get;
        // A delegate which sets a value in the backend
        protected Setter set;

        /// <summary>
        /// Updates the virtual data model to a value in the UI
        /// </summary>
        public abstract void UpdateModelFromUI();

        /// <summary>
        /// Updates the UI to a value in the virtual data model
        /// </summary>
        public abstract void UpdateUIFromModel();

        /// <summary>
        /// Updates the API backend to a value in the virtual data model
        /// </summary>
        public abstract void UpdateLogicFromModel();

        /// <summary>
        /// Updates the visual model to a value in the API backend
        /// </summary>
        public abstract void UpdateModelFromLogic();

        #region Utility Methods

        /// <summary>
        /// Passes in a getter, setter and title to be displayed at the label field
        /// </summary>
        public OptionUI Initialize(Getter getter, Setter setter, string title)
        {
            // Stores the delegates only. No value is pulled, so callers must sync before the UI
            // shows the backend value.
            get = getter;
            set = setter;
            // Titles are always displayed uppercase.
            label.text = title.ToUpper();

            return this;
        }

        #endregion

        #region Events

        public void OnPointerEnter(PointerEventData eventData)
        {
            // master must be assigned before the pointer enters, or this throws.
            master.OnHover(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            master.HideDescription();
        }

        #endregion

        #region Delegates
        // These delegates are created to pass in as parameters
        // The implementation is whatever you want it to be

        public delegate object Getter();
        /// <summary>
        /// Values pass as object, so value types are boxed and the receiver must cast back to the
        /// exact type.
        /// </summary>
        public delegate void Setter(object obj);

        #endregion
    }
}
