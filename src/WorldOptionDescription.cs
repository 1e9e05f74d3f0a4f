/*
 * Option description view for world options, adding nothing to the base.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class WorldOptionDescription : OptionDescription
    {
    }
}
