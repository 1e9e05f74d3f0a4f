/*
 * Shows this object only when the game is reported as out of date, and hides it otherwise.
 */
using UnityEngine;
using ProjectAutomata;

namespace UI
{
    public class GameNotUpToDateText : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
            gameObject.SetActive(!VersionRetriever.gameIsUpToDate);
        }
    }
}
