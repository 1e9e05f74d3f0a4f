/*
 * Makes an AI player try to gain regions on a day-based cooldown. Each day end counts the timer
 * down. When it reaches zero and a deterministic roll passes expansionChance, regions are sorted
 * into two groups: ones with no permit owner, and ones owned by the local player other than its HQ
 * region. The agent may first offer to buy the best-scored region from the local player.
 * Otherwise, if no auction is running or queued, it auctions the best-scored unowned region. A
 * region scores infinity for a needed resource, 1 if more space is needed, else 0. The timer is
 * then redrawn from cooldown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class ExpansionAgent : AiPlayerComponent, IExpansionAgent
    {
        [RangeAttribute(0f, 1f)]
        public float expansionChance = 0.5f;

        [GameDataObjectProperty(typeof(ProductCategory))]
        public ProductCategory rawResourceCategory;

        /// <summary>
        /// IsInterestedIntoRegion answers false unless at least this many regions have no permit
        /// taken.
        /// </summary>
        public int minFreeRegions = 2;

        [GameDataObjectProperty(typeof(PermitType))]
        public PermitType fullPermitType;

        /// <summary>
        /// Chance of trying a purchase offer to the local player before falling back to an auction.
        /// </summary>
        public float purchasePermitChance = 0.5f;

        /// <summary>
        /// Days before the first attempt, drawn once while the timer is still negative.
        /// </summary>
        public RangedInt initialCooldown;
        /// <summary>
        /// Days drawn after every attempt, whether or not anything was offered or auctioned.
        /// </summary>
        public RangedInt cooldown;

        // instance fields

        private List<ProductDefinition> _rawResources = new List<ProductDefinition>();

        [SavegameSerialized]
        private int _cooldownTimer = int.MinValue;

        public override void OnActorAwake(IActor actor)
        {
            base.OnActorAwake(actor);
            GameData.instance.GetAssets((DataCategory)rawResourceCategory, _rawResources);
            // Unsubscribed in OnDestroy.
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;

            if (_cooldownTimer < 0)
            {
                _cooldownTimer = initialCooldown.RandomInRange();
            }
        }

        private void OnDestroy()
        {
            // The time manager may already be gone at teardown, so the handler is only removed if
            // it still exists.
            if (ManagerBehaviour<TimeManager>.instance != null)
            {
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
            }
        }

        private void OnDayEnd(GameDate gd)
        {
            // Decrements before testing; a timer of 3 attempts on the third day end (3→2, 2→1,
            // 1→0).
            if ((--_cooldownTimer) > 0)
            {
                return;
            }

            float attemptExpansionRoll = (float)World.instance.deterministicRandom.NextDouble();
            if (attemptExpansionRoll > expansionChance)
            {
                return;
            }

            List<Region> takenRegions = ListPool<Region>.Get();
            List<Region> availableRegions = ListPool<Region>.Get();
            foreach (Region region in ManagerBehaviour<RegionManager>.instance.regions)
            {
                IActor regionOwner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region);
                if (regionOwner == null)
                {
                    availableRegions.Add(region);
                    continue;
                }

                // Regions owned by other actors are in neither list; the local player's HQ region
                // is never offered for purchase.
                if (regionOwner == Player.localPlayer && region != Player.localPlayer.hq.region)
                {
                    takenRegions.Add(region);
                }
            }

            Region bestRegion;
            LocalPlayerPurchaseOfferAgent localPlayerOfferAgent = Player.localPlayer.Get<LocalPlayerPurchaseOfferAgent>();
            // The roll and the evaluation only happen when no offer is pending. If this branch
            // fails for any reason, including no region scoring above 0, the auction branch is
            // tried instead.
            if (!localPlayerOfferAgent.HasOffer() && World.instance.deterministicRandom.NextDouble() < purchasePermitChance && EvaluateRegions(takenRegions, out bestRegion))
            {
                localPlayerOfferAgent.HandleOffer(bestRegion, actor);
            }
            else if (ManagerBehaviour<AuctionsManager>.instance.currentAuction == null
                && ManagerBehaviour<AuctionsManager>.instance.auctionQueue.Count == 0
                && EvaluateRegions(availableRegions, out bestRegion))
            {
                ManagerBehaviour<PermitManager>.instance.AuctionPermit(player, bestRegion, fullPermitType);
            }

            // Reset even when neither an offer nor an auction was made.
            _cooldownTimer = cooldown.RandomInRange();

            ListPool<Region>.Return(availableRegions);
            ListPool<Region>.Return(takenRegions);
        }

        /// <summary>
        /// Keeps only positive scores and sorts them highest first, so bestRegion is the top
        /// scorer; with no positive score it stays null and the result is false.
        /// </summary>
        private bool EvaluateRegions(List<Region> regions, out Region bestRegion)
        {
            bestRegion = null;

            List<RegionEvaluation> evaluations = ListPool<RegionEvaluation>.Get();
            foreach (Region region in regions)
            {
                float score = EvaluateRegion(region);
                if (score > 0f)
                {
                    evaluations.Add(new RegionEvaluation(region, score));
                }
            }

            if (evaluations.Count > 0)
            {
                evaluations.Sort((RegionEvaluation x, RegionEvaluation y) => y.score.CompareTo(x.score));
                bestRegion = evaluations[0].region;
            }

            ListPool<RegionEvaluation>.Return(evaluations);
            return bestRegion != null;
        }

        public bool IsInterestedIntoRegion(Region region)
        {
            if (TooManyRegionsTaken())
            {
                return false;
            }

            return EvaluateRegion(region) > 0f;
        }

        /// <summary>
        /// A region still in auction cooldown scores 0. Any needed resource returns infinity at
        /// once, so such regions outrank regions scored 1 for space alone.
        /// </summary>
        private float EvaluateRegion(Region region)
        {
            if (region.permitAuctionCooldown > 0)
            {
                return 0f;
            }

            foreach (ProductDefinition resource in region.availableResources.Keys)
            {
                if (NeedsResource(resource))
                {
                    return float.PositiveInfinity;
                }
            }

            if (NeedsMoreSpace())
            {
                return 1f;
            }

            return 0f;
        }

        /// <summary>
        /// A resource is needed when no owned region has it, or when its first origin building
        /// cannot be built in any ready zone of the regions that do.
        /// </summary>
        private bool NeedsResource(ProductDefinition resource)
        {
            List<Region> regionsWithResource = ListPool<Region>.Get();
            if (!TryGetRegionsWithResource(resource, regionsWithResource))
            {
                ListPool<Region>.Return(regionsWithResource);
                return true;
            }

            ReadOnlyList<Building> origins = RecipeDatabase.instance.GetOriginsOfProduct(resource);
            // Only the first listed origin building is checked.
            Building building = origins[0];
            if (!CanBuildInRegions(building, regionsWithResource))
            {
                ListPool<Region>.Return(regionsWithResource);
                return true;
            }

            ListPool<Region>.Return(regionsWithResource);
            return false;
        }

        private bool TryGetRegionsWithResource(ProductDefinition resource, List<Region> regionsWithResource)
        {
            foreach (Region region in player.ownedRegions)
            {
                if (region.IsResourceAvailable(resource))
                {
                    regionsWithResource.Add(region);
                }
            }

            return regionsWithResource.Count > 0;
        }

        private bool CanBuildInRegions(Building building, List<Region> regions)
        {
            foreach (Region region in regions)
            {
                RegionZones zones;
                if (!player.zones.TryGetZonesIfReady(region, out zones))
                {
                    // Regions whose zones are not ready count as places where the building cannot
                    // go.
                    continue;
                }

                if (zones.industrialZone.CanBuild(building) || zones.ruralZone.CanBuild(building))
                {
                    return true;
                }
            }

            return false;
        }

        private bool NeedsMoreSpace()
        {
            return NeedsMoreSpace(zones => zones.industrialZone) || NeedsMoreSpace(zones => zones.ruralZone);
        }

        /// <summary>
        /// True only if every owned region with ready zones says the chosen zone needs more space.
        /// Regions without ready zones are skipped, so with none ready the answer is true.
        /// </summary>
        private bool NeedsMoreSpace(Func<RegionZones, RegionZone> resolveZoneFunc)
        {
            foreach (Region region in player.ownedRegions)
            {
                if (!player.zones.TryGetZonesIfReady(region, out RegionZones zones))
                {
                    continue;
                }
                RegionZone zone = resolveZoneFunc(zones);
                if (!zone.NeedsMoreSpace())
                {
                    return false;
                }
            }

            return true;
        }

        private bool TooManyRegionsTaken()
        {
            // Counts regions without a taken permit and stops early at minFreeRegions; e.g. with
            // minFreeRegions 2 and only one free region it returns true.
            int count = 0;
            foreach (Region region in ManagerBehaviour<RegionManager>.instance.regions)
            {
                if (!ManagerBehaviour<PermitManager>.instance.IsPermitTaken(region))
                {
                    count++;
                    if (count >= minFreeRegions)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Pairs a region with its score so the candidates can be sorted.
        /// </summary>
        private struct RegionEvaluation
        {
            public Region region;
            public float score;

            public RegionEvaluation(Region region, float score)
            {
                this.region = region;
                this.score = score;
            }
        }
    }
}
