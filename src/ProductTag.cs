/*
 * Concrete tag type for products, stored in savegame game data as product tags.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [System.Serializable]
    [SavegameGameDataObject(gameDataType = "productTags")]
    public class ProductTag : Tag<ProductTag>
    {
    }
}
