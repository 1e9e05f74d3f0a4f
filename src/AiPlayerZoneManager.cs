/*
 * AI player component keeping one RegionZones per region it has added, and answering production
 * queries by summing over owned regions whose zones are ready. It listens to the player's building
 * queue and reports successful builds to the zone's production tracker, or records failed ones.
 * HasRequiredResources walks recipes down to raw resources and checks their availability in owned
 * regions. The dictionary is not saved directly: it becomes a list on save and is rebuilt after
 * load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
    public class AiPlayerZoneManager : AiPlayerComponent, IProductionTracker
    {
        #region Data

        /// <summary>
        /// Products in this category end the recursion in HasRequiredResources.
        /// </summary>
        [GameDataObjectProperty(typeof(ProductCategory))]
        public ProductCategory rawResourceCategory;
        /// <summary>
        /// Decides the producer flag passed along when a build fails.
        /// </summary>
        [GameDataObjectProperty(typeof(BuildingCategory))]
        public List<BuildingCategory> producerCategories;
        /// <summary>
        /// Routes products to the industrial zone in TryGetProductionZone, and is checked before
        /// the rural list.
        /// </summary>
        [GameDataObjectProperty(typeof(ProductCategory))]           
        public List<ProductCategory> industrialProducts;
        [GameDataObjectProperty(typeof(ProductCategory))]           
        public List<ProductCategory> ruralProducts;

        #endregion
        #region State
        
        private Dictionary<Region, RegionZones> _zones = new Dictionary<Region, RegionZones>();

        [SavegameSerialized]
        private List<RegionZones> _savegameZones;
        
        #endregion
        #region Initialization

        public override void OnActorAwake(IActor actor)
        {
            base.OnActorAwake(actor);
            
            ((AiPlayer)this.actor).buildingQueue.requestHandled += OnBuildingQueueRequestHandlded;
        }

        /// <summary>
        /// Builds with no zone are ignored. A failed build is recorded with its warehouse and the
        /// hub's moduleOwner, which is null when there is no hub.
        /// </summary>
        private void OnBuildingQueueRequestHandlded(BuildingQueueRequestHandledDelegateArgs args)
        {
            var zone = args.context.zone;
            if (ReferenceEquals(zone, null))
            {
                // A request handled outside of a zone (free init)
                return;
            }
            
            // We create, build, or fail to build a building on our own
            // thus we don't rely on ClosestProducerFinder's three-step
            // request-ack-confirm mechanism but instead rely
            // exclusively on the OnProducer* methods.
            if (args.state == BuildingQueueRequestState.SUCCEEDED)
            {
                zone.productionTracker.OnBuiltInZone(args.building);
            }
            else
            {
                var hub = args.context.hub;
                // The Unity bool test on a non-null reference is false once the object is
                // destroyed, which catches a hub destroyed after the request.
                var hubDestroyed = !ReferenceEquals(hub, null) && !hub;
                if (hubDestroyed)
                {
                    // hmm ... this can actually happen
                    return;
                }
				var prefabIsProducer = args.prefab.category.IsInAnyCategory(producerCategories);
                zone.RememberCouldNotBuild(args.prefab, args.context.warehouse, hub?.moduleOwner, prefabIsProducer);
            }
        }

        /// <summary>
        /// A region may only be added once; its zones are set up before they are stored.
        /// </summary>
        public void AddRegion(Region region)
        {
            if (_zones.ContainsKey(region))
            {
                throw new InvalidOperationException();
            }
            
            var regionZones = new RegionZones(region);
            regionZones.Setup();
            _zones.Add(region, regionZones);
        }

        /// <summary>
        /// Does nothing for a region that was never added.
        /// </summary>
        public void RemoveRegion(Region region)
        {
            if (_zones.TryGetValue(region, out var regionZones))
            {
                regionZones.CleanUp();
                _zones.Remove(region);
            }
        }

        public bool TryGetZones(Region region, out RegionZones zones)
        {
            return _zones.TryGetValue(region, out zones);
        }

        /// <summary>
        /// Zones that exist but are not ready count as missing.
        /// </summary>
        public bool TryGetZonesIfReady(Region region, out RegionZones zones)
        {
            return TryGetZones(region, out zones) && zones.ready;
        }

        #endregion
        #region Properties

        public float GetDailyProduction(ProductDefinition product)
        {
            return AggregateZones(product, (x, y) => x.GetDailyProduction(y));
        }

        public float GetDailyConsumption(ProductDefinition product)
        {
            return AggregateZones(product, (x, y) => x.GetDailyConsumption(y));
        }
        
        public float GetDailyNetProduction(ProductDefinition product)
        {
            return AggregateZones(product, (x, y) => x.GetDailyNetProduction(y));
        }

        /// <summary>
        /// Two ready regions at 3 and 5 a day give 8; missing or unready zones add nothing, and no
        /// owned regions gives 0.
        /// </summary>
        private float AggregateZones(ProductDefinition product, Func<RegionZones, ProductDefinition, float> func)
        {
            var amount = 0f; 
            
            foreach (var region in player.ownedRegions)
            {
                if(!TryGetZonesIfReady(region, out var regionZones))
                {
                    continue;
                }
                
                amount += func(regionZones, product);
            }
            
            return amount;
        }

        #endregion
        #region Other methods

        private void OnDrawGizmos()
        {
            
            var c = Gizmos.color;
            foreach (var zones in _zones.Values)
            {
                if(!zones.ready)
                {
                    continue;
                }
                
                Gizmos.color = Color.blue;
                // The bars are 5 units tall and raised by half that, so they stand on the center
                // point; blue is industrial and red is rural.
                Gizmos.DrawCube(World.Pos(zones.industrialCenter) + 2.5f * Vector3.up, new Vector3(0.5f,  5f, 0.5f));
                
                Gizmos.color = Color.red;
                Gizmos.DrawCube(World.Pos(zones.ruralCenter) + 2.5f * Vector3.up, new Vector3(0.5f,  5f, 0.5f));
            }
            Gizmos.color = c;
        }
        
        /// <summary>
        /// Only the first recipe is followed, so a product needs at least one recipe. For example,
        /// ingredients A, raw and present, and B, raw and absent, give false; a recipe with no
        /// ingredients gives true.
        /// </summary>
        public bool HasRequiredResources(ProductDefinition product)
        {
            if (IsRawResource(product))
            {
                return HasResource(product);
            }
            
            var recipes = RecipeDatabase.instance.GetRecipes(product);

            var recipe = recipes[0];
            
            foreach (var prod in recipe.ingredients)
            {
                if (!HasRequiredResources(prod.definition))
                {
                    return false;
                }
            }
            
            return true;
        }
        
        private bool HasResource(ProductDefinition product)
        {
            foreach (var region in player.ownedRegions)
            {
                if (region.IsResourceAvailable(product))
                {
                    return true;
                }
            }
            
            return false;
        }

        private bool IsRawResource(ProductDefinition product)
        {
            return product.category.IsInCategory(rawResourceCategory);
        }

        /// <summary>
        /// Returns false when the region's zones are missing or not ready, and throws when a ready
        /// region's product fits neither category list.
        /// </summary>
        public bool TryGetProductionZone(Region region, ProductDefinition product, out RegionZone zone)
        {
            zone = null;

            if (!TryGetZonesIfReady(region, out var rz))
            {
                return false;
            }
            
            if (product.category.IsInAnyCategory(industrialProducts))
            {
                zone = rz.industrialZone;
                return true;
            }

            if (product.category.IsInAnyCategory(ruralProducts))
            {
                zone = rz.ruralZone;
                return true;
            }

            throw new InvalidOperationException();
        }
        #endregion
		#region Savegames

		/// <summary>
		/// Snapshots the zone objects into the serialized list.
		/// </summary>
		public void OnSavegameSerialize()
		{
			_savegameZones = _zones.Values.ToList();
		}

		/// <summary>
		/// Rebuilds the dictionary keyed by each zone's own region, needs the list written at save
		/// time, and then clears it.
		/// </summary>
		public void AfterSavegameLoad()
		{
			_zones = _savegameZones.ToDictionary(x => x.region, x => x);
			_savegameZones = null;
			
			foreach (var zone in _zones.Values)
			{
				zone.AfterSavegameLoad();
			}
		}

		#endregion
	}
}
