/*
 * Shows a Sprite in a UI Image and sizes the view to the width-to-height ratio of the sprite's
 * texture; other object types are ignored.
 */
using UnityEngine;
using UI = UnityEngine.UI;

namespace ProjectAutomata {
    public class RuntimeSpriteAssetDrawer : RuntimeGraphicAssetDrawer {
        public override RuntimeAssetDrawer.DrawerType drawerType => RuntimeAssetDrawer.DrawerType.Sprite;

        protected UI::Image image => _graphic as UI::Image;

        public override void DrawAsset(Object obj) {
            if(obj is Sprite) {
                image.sprite = obj as Sprite;
                base.DrawAsset(obj);
            }
        }

        protected override float GetAspect(Object obj) {
            Sprite sprite = obj as Sprite;
            // Uses the whole texture's size, so a 512 by 256 texture gives an aspect of 2.
            return (float)sprite.texture.width / sprite.texture.height;
        }

    }
}
