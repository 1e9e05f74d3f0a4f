/*
 * Holds a save name, folder and key and builds a .sav path and savegame header from them; Update
 * is empty, so nothing is saved from here.
 */
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
    public class DevQuicksave : MonoBehaviour
    {
        [Multiline]
        public string name = "DEBUG";

        [Multiline]
        public string path = "C:";
        public KeyCode quicksaveKey = KeyCode.F1;

        void Update()
        {
        }

        /// <summary>
        /// Appends the name plus .sav to the folder, so the default name DEBUG gives DEBUG.sav
        /// inside path.
        /// </summary>
        private string GetPath()
        {
            return System.IO.Path.Combine(path, string.Format("{0}.sav", name));
        }

        private SavegameHeader GetSavegameHeader()
        {
            return SavegameHeader.Create(name);
        }
    }
}
