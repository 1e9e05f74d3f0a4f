/*
 * Named difficulty preset; the option table and the preset dropdown both sort presets with
 * CompareTo.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Preset")]
    public class Preset : ScriptableObject, IComparable<Preset>
    {
        public int    uiOrder;
        public string displayName;

        public int CompareTo(Preset other)
        {
            // The reversed comparison sorts in descending order: uiOrder values 1, 3, 2 end up as
            // 3, 2, 1.
            return other.uiOrder.CompareTo(uiOrder);
        }
    }
}
