/*
 * Subclass of the resource generator that withholds every node listed in restrictedResources: the
 * override returns false for them, so base generation skips them on land and on water.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class WGResourcesScenario : WGResources
	{
		public ResourceNode[] restrictedResources;
		private readonly HashSet<ResourceNode> restrictedResourcesSet = new HashSet<ResourceNode>();

		protected override WGResult DoGenerate()
		{
			foreach(var restrictedResource in restrictedResources)
			{
				restrictedResourcesSet.Add(restrictedResource);
			}
			return base.DoGenerate();
		}

		protected override bool AllowResourceNodePrefab(ResourceNode node)
		{
			return !restrictedResources.Contains(node);
		}
	}
}
