/*
 * Shows an SVG asset in an SVGImage, using its canvas rectangle's width-to-height ratio as the
 * aspect; other object types are ignored.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata {
    public class RuntimeSvgAssetDrawer : RuntimeGraphicAssetDrawer {
        public override RuntimeAssetDrawer.DrawerType drawerType => RuntimeAssetDrawer.DrawerType.Svg;

        protected SVGImage image => _graphic as SVGImage;

        public override void DrawAsset(Object obj) {
            if(obj is SVGAsset) {
                image.vectorGraphics = obj as SVGAsset;
                base.DrawAsset(obj);
            }
        }

        protected override float GetAspect(Object obj) {
            SVGAsset asset = obj as SVGAsset;
            // A canvas 300 wide and 100 high gives an aspect ratio of 3.
            return asset.canvasRectangle.width / asset.canvasRectangle.height;
        }
    }
}
