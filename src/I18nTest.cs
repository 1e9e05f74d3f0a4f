/*
 * Logs two lookups, loads the first language, then repeats the first lookup to compare results
 * after an explicit load.
 */
using UnityEngine;

namespace ProjectAutomata
{
    // Tests the game's localization system.
    public class I18nTest : MonoBehaviour
    {
        private void Start()
        {
            Debug.Log("Test 1: " + I18n.Get("test.key"));
            Debug.Log("Test 2: " + I18n.Get("test.key2"));

            I18n.LoadLanguage(I18n.GetLanguages()[0]);

            Debug.Log("Test 3: " + I18n.Get("test.key"));
        }
    }
}
