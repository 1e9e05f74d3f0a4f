using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ProjectAutomata
{
    public static class LocalizationUtility
    {
        // Recursively obtains the key for a game object based on its hierarchy.
        public static string GetKeyFromHierarchy(GameObject target)
        {
            string key = string.Empty;

            Transform parent = target.transform.parent;
            if (parent)
            {
                // For example, an object "Play Button" under "Main Menu" gets the key
                // "mainmenu.playbutton".
                key += GetKeyFromHierarchy(parent.gameObject) + ".";
            }

            // ToLower follows the current culture, so keys built on different machines can differ.
            key += target.name.Replace(" ", string.Empty).ToLower();
            return key;
        }

        public static string CleanUpKey(string key)
        {
            return key?.Replace(" ", string.Empty).ToLower();
        }

        public static string CleanUpText(string text)
        {
            // Null and empty both come back as empty.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // Newlines are escaped and carriage returns dropped so each text fits on one row of
            // the sheet.
            return text.Replace("\n", "\\n").Replace("\r", string.Empty);
        }

        // This function is used to ensure a key isn't being reused. If the key is being reused, we append a number to the key.
        public static string MakeKeyUnique(string key, HashSet<string> uniqueKeySet)
        {
            while(uniqueKeySet.Contains(key))
            {
                // Only trailing digits count: "label2" becomes "label3", and "label" becomes
                // "label1".
                Match match = Regex.Match(key, @"(\d+)$");
                if (!match.Success)
                {
                    key += "1";
                }
                else
                {
                    string numberStr = match.Groups[1].Value;
                    // A run of trailing digits too long for an int makes int.Parse throw.
                    int number = int.Parse(numberStr) + 1;
                    // LastIndexOf finds the trailing run, since the same digits can't occur later
                    // in the key.
                    key = key.Substring(0, key.LastIndexOf(numberStr)) + number;
                }
            }

            return key;
        }
    }
}
