/*
 * Copies AI player name and suffix arrays from JSON into the AiPlayerNameList asset as lists; both
 * arrays must be non-null, since each List constructor copies its source.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(AiPlayerNameList))]
    public class CCAiPlayerNameList : CCSingleSOModel<AiPlayerNameList>
    {

        public string[] names;

        public string[] suffixes;

        public override void LoadData()
        {
            obj.names = new List<string>(names);
            obj.suffixes = new List<string>(suffixes);
        }
    }
}
