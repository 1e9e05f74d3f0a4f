/*
 * Shows a Texture2D in a RawImage, sized to the texture's width-to-height ratio; other object
 * types are ignored.
 */
using UnityEngine;
using UI = UnityEngine.UI;

namespace ProjectAutomata {
    public class RuntimeTextureAssetDrawer : RuntimeGraphicAssetDrawer {
           public override RuntimeAssetDrawer.DrawerType drawerType => RuntimeAssetDrawer.DrawerType.Texture;

        protected UI::RawImage image => _graphic as UI::RawImage;

        public override void DrawAsset(Object obj) {
            if(obj is Texture2D) {
                image.texture = obj as Texture2D;
                base.DrawAsset(obj);
            }
        }

        protected override float GetAspect(Object obj) {
            Texture2D texture = obj as Texture2D;
            // The width is cast to float before the division, so a 100 by 200 texture gives 0.5
            // instead of integer 0.
            return (float)texture.width / texture.height;
        }
    }
}
