// Stand-in for SVG Importer's SVGAsset, SVGImporterSettings and SVGImage: an asset holds its SVG text and the canvas read from it, an image holds its asset; nothing is drawn.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace SVGImporter
{
	public class SVGImporterSettings
	{
		public static SVGImporterSettings Get { get; } = new SVGImporterSettings();
	}

	public class SVGAsset : ScriptableObject
	{
		public string svgFile;
		private Mesh _mesh;

		public static SVGAsset Load(string svgFile, SVGImporterSettings settings)
		{
			SVGAsset asset = CreateInstance<SVGAsset>();
			asset.svgFile = svgFile;
			return asset;
		}

		// The root element's viewBox, else its width and height.
		public Rect canvasRectangle
		{
			get
			{
				string tag = Regex.Match(svgFile ?? "", @"<svg\b[^>]*>", RegexOptions.IgnoreCase).Value;
				float[] box = Regex.Match(tag, @"viewBox\s*=\s*[""']([^""']*)[""']").Groups[1].Value
					.Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
				if (box.Length == 4)
					return new Rect(box[0], box[1], box[2], box[3]);
				return new Rect(0, 0, Number(Regex.Match(tag, @"\swidth\s*=\s*[""']\s*([0-9.]+)").Groups[1].Value),
					Number(Regex.Match(tag, @"\sheight\s*=\s*[""']\s*([0-9.]+)").Groups[1].Value));
			}
		}

		public Bounds bounds => new Bounds(canvasRectangle.center, canvasRectangle.size);

		// An empty mesh with the canvas's bounds.
		public Mesh sharedMesh => _mesh ? _mesh : (_mesh = new Mesh { name = name, bounds = bounds });
		public Mesh mesh => sharedMesh;

		private static float Number(string text) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : 0f;
	}

	public class SVGImage : MaskableGraphic
	{
		public SVGAsset vectorGraphics { get; set; }
	}
}
