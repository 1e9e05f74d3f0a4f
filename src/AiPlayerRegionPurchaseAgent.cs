/*
 * Handles an AI player's side of region permit trades. As seller, EvaluatePermitPurchaseOffer runs
 * a fixed series of checks and, if all pass, calls the shared transfer routine; most refusals
 * start a cooldown on the region. As buyer, a coroutine clears the purchased region by demolishing
 * everything except resource node demolishables in batches spread across frames. Only then is the
 * region given to the AiPlayer. The region being cleared is saved, so a loaded game starts the
 * clearing again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class AiPlayerRegionPurchaseAgent : RegionPurchaseAgent
    {
        [Range(0f, 1f)]
        public float acceptPurchaseOfferChance = 0.8f;
        /// <summary>
        /// This value is written into region.permitPurchaseCooldown when an offer is refused.
        /// </summary>
        public int permitPurchaseCooldown = 90;
        public int scannedTilesPerFrame = 100;
        public int maxDemolishablesPerFrame = 5;
        [SavegameSerialized] private Region _regionBeingCleared;
        
        /// <summary>
        /// The parameter actor is the buyer, and this.actor is the seller. The first two refusals
        /// only log errors and leave the cooldown unchanged; the HQ, contract and random refusals
        /// set it. The method returns whatever TransferRegionOwnership returns.
        /// </summary>
        public bool EvaluatePermitPurchaseOffer(Region region, IActor actor, int offeredAmount)
        {
            if (region.permitPurchaseCooldown > 0)
            {
                Debug.LogError("Attempted to purchase permit while region was still in cooldown!");
                return false;
            }
            
            if (ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region, null) != this.actor)
            {
                Debug.LogError("Attempted to purchase permit from incorrect actor!");
                return false;
            }
            
            if (((IPlayer) this.actor).hq?.region == region)
            {
                CooldownPermitPurchase(region);
                Debug.Log($"'{this.actor.actorName}' refused to sell permit to '{actor.actorName}' for '{region.regionName}' because its HQ is in it.");
                return false;
            }
            
            if (HasActiveContracsInRegion(region))
            {
                CooldownPermitPurchase(region);
                Debug.Log($"'{this.actor.actorName}' refused to sell permit to '{actor.actorName}' for '{region.regionName}' because it was handling a contract in it.");
                return false;
            }
            
            // The offer is accepted when the draw is at most acceptPurchaseOfferChance: with 0.8,
            // a draw of 0.75 accepts and 0.85 refuses. The draw comes from the world's
            // deterministic random source, not UnityEngine.Random.
            double deviation = World.instance.deterministicRandom.NextDouble();
            if (deviation > acceptPurchaseOfferChance)
            {
                CooldownPermitPurchase(region);
                Debug.Log($"'{this.actor.actorName}' refused to sell permit to '{actor.actorName}' for '{region.regionName}' because the generated value {deviation:P} was above the {acceptPurchaseOfferChance:P} threshold.");
                return false;
            }
            
            return TransferRegionOwnership(region, actor, offeredAmount);
        }
        
        private void CooldownPermitPurchase(Region region)
        {
            region.permitPurchaseCooldown = permitPurchaseCooldown;
        }

        /// <summary>
        /// True when the target building of any active contract lies in the region.
        /// </summary>
        private bool HasActiveContracsInRegion(Region region)
        {
            foreach (Contract contract in actor.contracts.activeContracts)
            {
                if (contract.target.building.region == region)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// The base call moves the seller's buildings and network tiles first; the cast requires
        /// this agent's actor to be an AiPlayer.
        /// </summary>
        protected override void OnRegionSold(Region region, IActor oldOwner, IActor newOwner)
        {
            base.OnRegionSold(region, oldOwner, newOwner);
            ((AiPlayer)actor).RemoveRegion(region);
        }
        
        protected override void OnRegionPurchased(Region region, IActor oldOwner, IActor newOwner)
        {
            base.OnRegionPurchased(region, oldOwner, newOwner);
            ClearRegion(region);
        }

        private void ClearRegion(Region region)
        {
            StartCoroutine(ClearRegionAsync(region));
        }

        /// <summary>
        /// The region is added to the AiPlayer only after demolition finishes; the field marks the
        /// job as in progress so it can be saved.
        /// </summary>
        private IEnumerator ClearRegionAsync(Region region)
        {
            _regionBeingCleared = region;
            yield return StartCoroutine(DemolishEverything(region));
            ((AiPlayer)actor).AddRegion(region);
            _regionBeingCleared = null;
        }

        /// <summary>
        /// Scans the region twice, with the same batching on each pass. With 250 tiles and
        /// scannedTilesPerFrame at 100, queries run after tiles 100 and 200, each followed by a
        /// one-frame yield, and the last 50 are queried after the loop. Resource node demolishables
        /// are dropped before any demolition, and the coroutine waits while the game is paused.
        /// </summary>
        private IEnumerator DemolishEverything(Region region)
        {
            List<int> tiles = ListPool<int>.Get();
            List<IDemolishable> demolishables = ListPool<IDemolishable>.Get();

            //Demolish buildings...
            int iter = 0;
            while (iter < 2)
            {
                foreach (int tile in region.tiles)
                {
                    tiles.Add(tile);
                    // Tiles are batched, so demolishables are queried once per
                    // scannedTilesPerFrame tiles; a final partial batch below that count is
                    // queried after the pass.
                    if (tiles.Count < scannedTilesPerFrame)
                    {
                        continue;
                    }
            
                    ManagerBehaviour<DemolishManager>.instance.GetDemolishables(actor, tiles, demolishables);
                    tiles.Clear();

                    for (int i = demolishables.Count - 1; i >= 0; i--)
                    {
                        if (demolishables[i] is ResourceNodeDemolishable)
                        {
                            demolishables.RemoveAt(i);
                        }
                    }
                            
                    while (ManagerBehaviour<SpeedControls>.instance.isPaused)
                    {
                        yield return null;
                    }

                    // Demolition runs only once at least maxDemolishablesPerFrame entries are
                    // collected. Otherwise the list is kept for the next batch, and the
                    // end-of-pass block demolishes whatever remains.
                    if (demolishables.Count >= maxDemolishablesPerFrame)
                    {
                        Demolish.All(demolishables, actor);
                        demolishables.Clear();
                    }
                    
                    yield return null;
                }

                if (tiles.Count > 0)
                {
                    ManagerBehaviour<DemolishManager>.instance.GetDemolishables(actor, tiles, demolishables);
                    tiles.Clear();
                }
                demolishables.RemoveAll(d => d is ResourceNodeDemolishable);
                while (ManagerBehaviour<SpeedControls>.instance.isPaused)
                {
                    yield return null;
                }
                if (demolishables.Count > 0)
                {
                    Demolish.All(demolishables, actor);
                    demolishables.Clear();
                }
                yield return null;

                iter++;
            }
            
            // The pooled lists are returned only after both passes complete.
            ListPool<IDemolishable>.Return(demolishables);
            ListPool<int>.Return(tiles);
        }
        
        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            // Clearing starts again from the first pass, because progress inside the coroutine is
            // not saved.
            if (isLoadedFromSavegame && _regionBeingCleared != null)
            {
                ClearRegion(_regionBeingCleared);
            }
        }
    }
}
