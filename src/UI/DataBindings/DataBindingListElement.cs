using System;
using UnityEngine;

namespace UI.DataBindings
{
    /// <summary>
    /// The root of one element made by a DataBindingListLeaf; binds the item it stands for.
    /// </summary>
    [AddComponentMenu("DataBindings/Roots/List Element")]
    public class DataBindingListElement : DataBinding
    {
        [NonSerialized] public object element;

        public override SerializableType targetType
        {
            get { return SerializableType.Get(element == null ? typeof(object) : element.GetType()); }
        }

        public override string dataBindingName
        {
            get { return "List Element ( " + targetType.typeName + ")"; }
        }

        protected override object targetObject
        {
            get { return element; }
        }
    }
}
