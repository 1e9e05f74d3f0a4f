/*
 * On Start, moves the object vertically to the height of the tile under it, plus `offset`, and
 * leaves x and z unchanged.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class FitToGround : MonoBehaviour
    {
        public float offset = 0;
        public bool canBeUnderwater;

        public void Start()
        {
            Vector3 pos = transform.position;
            // `canBeUnderwater` goes straight to the height lookup, so whether water clamps the
            // result is decided there.
            pos.y = World.Height.GetTileHeightFloat(Tile.GetIndex(transform.position), offset,canBeUnderwater);
            transform.position = pos;
        }
    }

}
