/*
 * Class attribute carrying an optional executionOrder; the parameterless constructor leaves it at
 * the int default of 0.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [AttributeUsage(AttributeTargets.Class)]
    public class GameDataLoadedListenerAttribute: Attribute
    {
        public GameDataLoadedListenerAttribute()
        {
        }
        public GameDataLoadedListenerAttribute(int executionOrder)
        {
            this.executionOrder = executionOrder;
        }
        public int executionOrder{get;set;}
    }
}
