/*
 * Byte-sized biome codes; values skip 0, 7 and 8, so default(Biome) matches no member.
 */
using System;

namespace ProjectAutomata
{
    public enum Biome : Byte
    {
        Shore = 1,
        Grass = 2,
        Forest = 3,
        Desert = 4,
        Border = 5,
        Mountain = 6,
        Snow = 9
    }
}
