/*
 * Asset with name and suffix lists; AiPlayerManager pools every such asset into shared lists and
 * draws random names from them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/AI Player Name List")]
    public class AiPlayerNameList : ScriptableObject
    {
        #region Data

        [NonLocalizedField]
        public List<string> names;

        [NonLocalizedField]
        public List<string> suffixes;

        #endregion
        #region Initialization

        public void LoadNames(List<string> names, List<string> suffixes)
        {
            // this.names is the asset's own list; the plain names is the caller's list that gets
            // appended to.
            names.AddRange(this.names);
            suffixes.AddRange(this.suffixes);
        }

        #endregion
    }
}
