/*
 * Supplies the sprite used as a building panel's header image.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public interface IBuildingPanelHeaderImageProvider
    {
        Sprite GetHeaderImage();
    }
}
