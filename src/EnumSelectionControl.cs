/*
 * Keeps an index into enumValues. Setting value only redraws the label and dots, while Next and
 * Previous wrap the index around the array and also raise onSelectionChanged. InitDots builds one
 * dot per entry, so it needs to run again after enumValues changes; UpdateView lights the dot
 * whose position equals the index.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    /// <summary>
    /// Steps through enumValues with Next and Previous, showing the chosen one in label and as the
    /// lit dot of a row of dots; player steps raise onSelectionChanged.
    /// </summary>
    public class EnumSelectionControl : MonoBehaviour
    {
        public string[] enumValues = new string[0];

        public TextMeshProUGUI label;

        public Transform dotsParent;
        public Toggle dotPrefab;

        public event Action<int> onSelectionChanged;

        private int _value;

        public int value
        {
            get { return _value; }
            set
            {
                _value = value;
                UpdateView();
            }
        }

        public void Next()
        {
            // With 3 values, Next from 2 gives 0. Previous adds Length - 1 so the result never
            // goes negative, and Previous from 0 gives 2. An empty array selects 0.
            Select(enumValues.Length == 0 ? 0 : (_value + 1) % enumValues.Length);
        }

        public void Previous()
        {
            Select(enumValues.Length == 0 ? 0 : (_value + enumValues.Length - 1) % enumValues.Length);
        }

        private void Select(int index)
        {
            value = index;
            onSelectionChanged?.Invoke(index);
        }

        /// <summary>
        /// Makes one dot per value anew.
        /// </summary>
        public void InitDots()
        {
            if (dotsParent && dotPrefab)
            {
                foreach (Transform dot in dotsParent)
                    Destroy(dot.gameObject);
                // Destroy takes effect only at the end of the frame, so DetachChildren empties the
                // parent now and UpdateView counts only the new dots.
                dotsParent.DetachChildren();
                foreach (string unused in enumValues)
                    Instantiate(dotPrefab, dotsParent).gameObject.SetActive(true);
            }

            UpdateView();
        }

        private void UpdateView()
        {
            if (label)
                label.text = _value >= 0 && _value < enumValues.Length ? enumValues[_value] : string.Empty;

            if (dotsParent)
                for (int i = 0; i < dotsParent.childCount; i++)
                {
                    Toggle dot = dotsParent.GetChild(i).GetComponent<Toggle>();
                    if (dot)
                        dot.SetIsOnWithoutNotify(i == _value);
                }
        }
    }
}
