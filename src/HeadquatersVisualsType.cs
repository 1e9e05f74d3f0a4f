/*
 * Serializable choice of headquarters look: default, rural, light industry or heavy industry.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public enum HeadquatersVisualsType
    {
        DEFAULT,
        RURAL,
        LIGHT_INDUSTRY,
        HEAVY_INDUSTRY
    }
}
