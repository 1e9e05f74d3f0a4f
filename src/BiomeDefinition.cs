/*
 * Declares an empty serializable class that holds no fields or methods.
 */
using System;

namespace ProjectAutomata
{
    [System.Serializable]
    public class BiomeDefinition
    {
    }
}
