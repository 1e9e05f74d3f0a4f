/*
 * Defines the shared base asset for static and dynamic event data. It holds a name, description,
 * icon, the months the event may occur, catalyst buildings and a trigger mode.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
    [System.Serializable]
    public class WorldEventDataBase : ScriptableObject
    {
        //**********************************
        //              GENERAL
        //**********************************

        [Header("General")]
        public string eventName;
        [TextArea]
        public string description;
        public SVGImporter.SVGAsset icon;
        /// <summary>
        /// This is a bit mask over Month via EnumFlags, so several months can be set at once.
        /// </summary>
        [EnumFlags(typeof(Month))]
        public int when;

        //**********************************
        //              CATALYSTS
        //**********************************

        [GameDataObjectProperty(typeof(Building))]
        [Header("Catalysts")]
        public List<Building> catalystBuildings;


        public WorldEventTriggerMode triggerMode;
    }
}
