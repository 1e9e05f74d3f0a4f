/*
 * Shows a hover tooltip whose text is a template filled from every DataBindingTextParameterLeaf on
 * the same object. Pointer enter opens the tooltip, and pointer exit or disabling closes it. While
 * the tooltip is open and updateEveryFrame is set, Update rebuilds the text every frame.
 */
using ProjectAutomata;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/Tooltip Leaf")]
    public class DataBindingTooltipLeaf : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public string parameterizedText;

        public Vector3 offset;

        public bool allCaps;

        public bool updateEveryFrame;

        /// <summary>
        /// True between opening and closing the tooltip; this gates the per-frame refresh.
        /// </summary>
        private bool _isActive;

        private DataBindingTextParameterLeaf[] _parameterLeafs;

        public void OnPointerEnter(PointerEventData eventData)
        {
            Activate();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Deactivate();
        }

        private void Activate()
        {
            _isActive = true;
            SimpleTooltip.OpenTooltip(MakeString(), transform, offset);
        }

        private void Deactivate()
        {
            SimpleTooltip.CloseTooltip();
            _isActive = false;
        }

        private string MakeString()
        {
            // The dictionary comes from a pool and goes back to it right after formatting, so it
            // must not be kept beyond this method.
            var dict = DictionaryPool<string, string>.Get();
            foreach (var parameterLeaf in _parameterLeafs)
            {
                // Keys are lower-cased, and a null value shows as "NULL". Two leafs whose names
                // differ only by case make Add throw.
                string parameterKey = parameterLeaf.parameterName.ToLower();
                string parameterValue = parameterLeaf.cachedObject?.ToString() ?? "NULL";
                dict.Add(parameterKey, parameterValue);
            }
            {
                var str = DataBindingHelper.ParameterizedFormat(parameterizedText, dict);
                DictionaryPool<string, string>.Return(dict);
                if (allCaps)
                    str = str.ToUpper();
                return str;
            }
            
        }

        private void Awake()
        {
            _parameterLeafs = GetComponents<DataBindingTextParameterLeaf>();
        }

        private void OnDisable()
        {
            // Ensures a tooltip opened here does not stay up after this object is disabled.
            Deactivate();
        }

        private void Update()
        {
            if (_isActive && updateEveryFrame)
                SimpleTooltip.instance.SetText(MakeString());
        }
    }
}
