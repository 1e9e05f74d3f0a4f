/*
 * Declares an empty class that has no fields or methods of its own.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata
{
    public class GameParameters
    {




    }
}
