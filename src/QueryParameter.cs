/*
 * Named query row; each read of value asks QueryToolUI.GetParameterValue, and valueGetter holds
 * the delegate GlobalQueryProvider assigns.
 */
using System;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [Serializable]
    [LocalizedType]
    public class QueryParameter : IQueryParameter
    {
        [FormerlySerializedAs("name")] public string _name;
        public string name => _name;

        public string value => ManagerBehaviour<QueryToolUI>.instance.GetParameterValue(this);

        public QueryParameterValueGetter valueGetter;
    }
}
