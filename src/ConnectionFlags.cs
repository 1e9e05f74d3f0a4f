/*
 * Serializable connection direction bits; DEFAULT marks a connection as both input and output.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    [Flags]
    public enum ConnectionFlags : uint
    {
        NONE        = 0,
        INPUT       = (1u << 0),
        OUTPUT      = (1u << 1),

        DEFAULT     = INPUT | OUTPUT,
    }
}
