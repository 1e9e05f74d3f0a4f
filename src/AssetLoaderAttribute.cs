/*
 * Marks an asset loader with its file extension and load order.
 */
using System;

namespace ProjectAutomata
{
    public class AssetLoaderAttribute : Attribute
    {
        public string fileEnding;
        public int order = 0;
    }
}
