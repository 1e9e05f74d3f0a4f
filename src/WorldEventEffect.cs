/*
 * Holds one built effect of a world event: its data, a modifier scale, and the targets it acts on
 * (products, buildings, recipes, a network name or a region). Instances are pooled, so Recycle
 * clears the data and the targets while keeping the same list objects for reuse. The modifier
 * property combines the data's modifier with the scale. Log and GetHashCode both describe the
 * current targets.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ProjectAutomata
{
	public class WorldEventEffect
	{
		#region Constants

		private const int INTERNAL_CAPACITY = 32;

		#endregion

		#region Fields

		public WorldEventEffectData data;
		public string network;
		public Region region;

		/// <summary>
		/// Scale taken from the creation parameters; 1 leaves the data's modifier unchanged.
		/// </summary>
		public float modifierMultiplier = 1f;

		public IList<ProductDefinition> products = new List<ProductDefinition>(INTERNAL_CAPACITY);
		public IList<Building> buildings = new List<Building>(INTERNAL_CAPACITY);
		public IList<Recipe> recipes = new List<Recipe>(INTERNAL_CAPACITY);

		#endregion

		#region API
		
		/// <summary>
		/// Data modifier times scale, floored at -100; e.g. -60 with scale 2 gives -120, which is
		/// returned as -100.
		/// </summary>
		public float modifier
		{
			get
			{
				var mod = data.modifier * modifierMultiplier;
				if (mod < -100f)
				{ 
					//Prevent from setting modifier less than -100% 
					mod = -100f;
				}

				return mod;
			}
		}

		public void Recycle()
		{
			data = null;

			products.Clear();
			buildings.Clear();
			recipes.Clear();

			network = null;
			region = null;
		}

		public void Log(StringBuilder str)
		{
			// Guid.Empty is logged when the effect has no region.
			var id = Guid.Empty;

			if (region != null)
			{
				id = region.id;
			}

			// The logged Id is GetHashCode, so effects with equal targets, region and data log the
			// same Id.
			str.AppendFormat("\tId: {0}", GetHashCode()).AppendLine();
			str.AppendFormat("\tType: {0}", data.type).AppendLine();
			str.AppendFormat("\tModifier: {0}", modifier).AppendLine();
			str.AppendFormat("\tWhere: {0}", id).AppendLine();

			foreach (var obj in products)
			{
				str.AppendFormat("\t\t{0}", obj.productName).AppendLine();
			}

			foreach (var obj in buildings)
			{
				str.AppendFormat("\t\t{0}", obj.buildingName).AppendLine();
			}

			foreach (var obj in recipes)
			{
				str.AppendFormat("\t\t{0}", obj.name).AppendLine();
			}

			if (!String.IsNullOrEmpty(network))
			{
				str.AppendFormat("\t\t{0}", network).AppendLine();
			}
		}

		#endregion

		#region Object

		/// <summary>
		/// Combines the target lists in order with a multiply-by-31 scheme, then XORs in the hashes
		/// of the network, the region id and the data. The order of the items matters, and an
		/// effect with only a network starts from the network's hash. The data must not be null,
		/// because its hash is always taken.
		/// </summary>
		public override int GetHashCode()
		{
			var result = 0;

			//No need to use both networks && products/buildings 'coz a single effect can't have both   
			if (buildings.Count > 0 || products.Count > 0 || recipes.Count > 0)
			{
				result = 19;
				foreach (var building in buildings)
				{
					result = result * 31 + building.GetHashCode();
				}

				foreach (var product in products)
				{
					result = result * 31 + product.GetHashCode();
				}

				foreach (var recipe in recipes)
				{
					result = result * 31 + recipe.GetHashCode();
				}
			}

			if (!String.IsNullOrEmpty(network))
			{
				if (result == 0)
				{
					result = network.GetHashCode();
				}
				else
				{
					result ^= network.GetHashCode();
				}
			}

			if (region != null)
			{
				result ^= region.id.GetHashCode();
			}

			result ^= data.GetHashCode();

			return result;
		}

		#endregion
	}
}
