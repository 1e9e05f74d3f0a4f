/*
 * Game mode asset, a data category that options list in includedModes so they appear for that
 * mode.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Game Mode")]
    [SavegameGameDataObject(gameDataType = "gameModes")]
    [Serializable]
    public class GameMode : DataCategory
    {
    }
}
