using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
	/// <summary>
	/// A look of the game the player can choose: UI colours, network preview colours, the
	/// visualizations of each resource node, the highlight colour and the colour temperature.
	/// </summary>
	[CreateAssetMenu(fileName = "New Theme", menuName = "Themes/Theme")]
	public class Theme : ScriptableObject
	{
		[Serializable]
		public class HighlightOverrides
		{
			public bool overrideHighlightColor;
			public Color highlightColorOutline;
		}

		[Serializable]
		public class NetworkPreviewColor
		{
			public ConnectivityNetwork network;
			public Color color;
		}

		[Serializable]
		public class ResourceNodeVisualizations
		{
			public ResourceNode resourceNode;
			public VariationCategory category;
			public List<GameObject> visualizations = new List<GameObject>();
		}

		public string displayName;
		public int uiOrder;

		public List<UIColorVariationProvider> uiColors = new List<UIColorVariationProvider>();
		public List<NetworkPreviewColor> networkPreviewColors = new List<NetworkPreviewColor>();
		public List<ResourceNodeVisualizations> resourceNodeVisualizations = new List<ResourceNodeVisualizations>();
		public HighlightOverrides highlightOverrides = new HighlightOverrides();
		public FloatParameter colorGradingTemperature = new FloatParameter();

		[NonSerialized]
		private Dictionary<ResourceNode, VisualizationProvider> _visualizationProviders;

		/// <summary>
		/// Null when the theme has no colours for key.
		/// </summary>
		public UIColorVariationProvider GetUIColorProvider(string key)
		{
			return uiColors.Find(p => p.key == key);
		}

		public bool TryGetNetworkPreviewLayerColor(ConnectivityNetwork network, out Color color)
		{
			NetworkPreviewColor entry = networkPreviewColors.Find(c => c.network == network);
			color = entry != null ? entry.color : default(Color);
			return entry != null;
		}

		/// <summary>
		/// A resource node the theme does not name gets an empty provider.
		/// </summary>
		public VisualizationProvider GetVisualizationProvider(ResourceNode resourceNode)
		{
			if (_visualizationProviders == null)
			{
				_visualizationProviders = new Dictionary<ResourceNode, VisualizationProvider>();
				foreach (ResourceNodeVisualizations entry in resourceNodeVisualizations)
					GetOrAddProvider(entry.resourceNode).RegisterVisualizations(entry.visualizations, entry.category);
			}

			return GetOrAddProvider(resourceNode);
		}

		private VisualizationProvider GetOrAddProvider(ResourceNode resourceNode)
		{
			VisualizationProvider provider;
			if (!_visualizationProviders.TryGetValue(resourceNode, out provider))
				_visualizationProviders.Add(resourceNode, provider = new VisualizationProvider());
			return provider;
		}
	}
}
