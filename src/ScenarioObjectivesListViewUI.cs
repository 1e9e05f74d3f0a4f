/*
 * Holds the objective categories and entries that a scenario editor edits. Initialize takes the
 * category list, orders it by priority and expands only the first one. Each entry keeps its amount
 * and year count, and clamps the year count while it is stepped. OnEnable copies the inspector
 * localizations into a static field so that entries can word their year counts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SVGImporter;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectAutomata
{
    [LocalizedType]
    public class ScenarioObjectivesListViewUI : MonoBehaviour
    {
        [FormerlySerializedAs("_localizations")]
        public Localizations localizations;

        /// <summary>
        /// Shared by all instances, so the most recently enabled list view supplies the words for
        /// every entry's timeString.
        /// </summary>
        private static Localizations staticLocalizations;

        [HideInInspector]
        public bool winOneMode;

        public List<ObjectiveCat> categories;

        public class ObjectiveCat
        {
            public bool minimized { get; set; } = true;

            public int priority { get; set; }

            public string name { get; set; }

            public List<ObjectiveEntry> objectiveEntries;

            public void ToggleMinimized()
            {
                minimized = !minimized;
            }
        }

        public class ObjectiveEntry
        {
            /// <summary>
            /// Upper limit for the year count stepped by IncreaseTime.
            /// </summary>
            public const int MAX_YEARS = 120;

            public string name { get; set; }

            public bool selected { get; set; }

            public int amount { get; set; }

            public string measure { get; set; }

            public int time { get; set; }

            public bool optional { get; set; }

            public SVGAsset icon { get; set; }

            public object userData;

            public string timeString
            {
                get
                {
                    // With the default words, time 1 gives "1 Year" and time 20 gives "20 Years".
                    // If no list view has been enabled yet, only the number and a trailing space
                    // appear.
                    if (time == 1)
                        return $"{time} {staticLocalizations?.year}";
                    return $"{time} {staticLocalizations?.years}";
                }
            }

            public void IncreaseTime(int amount)
            {
                // Example: time 115 increased by 10 becomes 120.
                time = Mathf.Min(MAX_YEARS, time + amount);
            }

            public void DecreaseTime(int amount)
            {
                // Never goes below one year: time 3 decreased by 5 becomes 1.
                time = Mathf.Max(1, time - amount);
            }

            public void SetAmountParsed(string amountStr)
            {
                // Every non-digit character is dropped first, so "1,000 t" becomes 1000. Input
                // with no digits throws a FormatException, and more digits than an int holds
                // throws an OverflowException.
                amount = int.Parse(Regex.Replace(amountStr, "[^\\d]", string.Empty));
            }

            public void SetTimeParsed(string timeStr)
            {
                // The parsed value is stored without the 1..MAX_YEARS clamp that the step methods
                // apply.
                time = Mathf.Abs(int.Parse(Regex.Replace(timeStr, "[^\\d]", string.Empty)));
            }

            public void ToggleSelected()
            {
                selected = !selected;
            }

            public void ToggleOptional()
            {
                optional = !optional;
            }
        }

        private void OnEnable()
        {
            staticLocalizations = localizations;
        }

        public void ToggleWinOneMode()
        {
            winOneMode = !winOneMode;
        }

        public void Initialize(List<ObjectiveCat> cats)
        {
            categories = cats;
            categories.Sort((x, y) => x.priority.CompareTo(y.priority));
            // Only the lowest-priority category starts expanded. First throws if the list is
            // empty.
            categories.First().minimized = false;
        }

        [System.Serializable]
        [LocalizedType]
        public class Localizations
        {
            public string year = "Year";

            public string years = "Years";
        }
    }
}
