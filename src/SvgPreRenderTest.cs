/*
 * Shows a 128 by 128 prerender of the asset on a RawImage each frame; later frames hit the cache.
 */
using UnityEngine;
using ProjectAutomata;
using UnityEngine.UI;

public class SvgPreRenderTest : MonoBehaviour
{

    public SVGImporter.SVGAsset asset;

	public void Update () {
	    Texture2D tex = SVGPreRenderer.instance.GetPrerendered(asset, 128, 128);
	    Utils.GetOrAddComponent<RawImage>(this).texture = tex;
	}
}
