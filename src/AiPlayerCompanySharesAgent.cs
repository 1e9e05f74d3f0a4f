/*
 * Drives an AI player's periodic share buying. Once the world is ready it listens for each day's
 * end and counts down a cooldown in days. When the cooldown expires it picks one affordable bundle
 * and buys it through the issuing company. It first looks at bundles from
 * GetBundlesOwnedByCompetition, then at bundles issued by other players, split by whether
 * GetOwnedBundles finds any for that player. One random roll drives both choices. Two scratch
 * lists are reused between calls, so the search methods are not reentrant.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Rendering.PostProcessing;
using Random = UnityEngine.Random;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class AiPlayerCompanySharesAgent : CompanySharesAgent
    {
        public RangedInt purchaseInitialCooldownInMonths;
        public RangedInt purchaseCooldownInMonths;
        /// <summary>
        /// Days left until the next purchase attempt; it is saved, so a loaded game continues the
        /// countdown instead of rolling a new one.
        /// </summary>
        [SavegameSerialized] private int _cooldownInDays;
        [Range(0f, 1f)]
        public float purchaseOwnBundlesChance = 0.5f;
        [Range(0f, 1f)]
        public float purchaseFromAlreadyOwnedCompanyChance = 0.75f;
        /// <summary>
        /// The highest price another bundle may have, as a fraction of this agent's own first
        /// bundle price; see CanAffordBundle.
        /// </summary>
        public float bundlePriceThreshold = 0.2f;

        private List<CompanyShareBundle> _tempBundles = new List<CompanyShareBundle>();
        private List<CompanyShareBundle> _tempAffordableBundles = new List<CompanyShareBundle>();
        
        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            if (!isLoadedFromSavegame)
            {
                // Only a new world rolls the first cooldown; months become days at 30 each, so a
                // roll of 3 gives 90 days.
                _cooldownInDays = purchaseInitialCooldownInMonths.RandomInRange() * 30;
            }
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }

        private void OnDestroy()
        {
            if (ManagerBehaviour<TimeManager>.instance != null)
            {
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
            }
        }
        
        private void OnDayEnd(GameDate gd)
        {
            DailyTick();
        }

        private void DailyTick()
        {
            // Pre-decrement: with 90 days left, the 90th call brings it to 0 and the attempt runs.
            // The next cooldown is set before buying, so it restarts whether or not a bundle is
            // found.
            if (--_cooldownInDays > 0)
            {
                return;
            }

            _cooldownInDays = purchaseCooldownInMonths.RandomInRange() * 30;
            PurchaseBundle();
        }
        
        private void PurchaseBundle()
        {
            Debug.Log($"{actor} attempting to purchase stocks.");
            
            CompanyShareBundle bundle = FindAffordableBundleFromOwnCompany();
            // The same roll serves both choices. With chances 0.5 and 0.75, a roll of 0.6 skips
            // buying back and then takes the already-owned company's bundle, while 0.8 takes the
            // new company's bundle. A roll below 0.5 reaches the second step only when no own
            // bundle was affordable.
            float rnd = Random.value;
            if (bundle != null && rnd < purchaseOwnBundlesChance)
            {
                Debug.Log($"{actor} decided to purchase back stocks from {bundle.owner}.");
                PurchaseBundle(bundle);
                return;
            }
            
            CompanyShareBundle bundleFromAlreadyOwnedCompany = FindAffordableBundle(FindAfforableBundleBehaviour.ALREADY_OWNED_COMPANY);
            CompanyShareBundle bundleFromNewCompany = FindAffordableBundle(FindAfforableBundleBehaviour.NEW_COMPANY);
            if (bundleFromAlreadyOwnedCompany != null && bundleFromNewCompany != null)
            {
                bundle = rnd < purchaseFromAlreadyOwnedCompanyChance ? bundleFromAlreadyOwnedCompany : bundleFromNewCompany;
            }
            else if (bundleFromAlreadyOwnedCompany != null)
            {
                bundle = bundleFromAlreadyOwnedCompany;
            }
            else
            {
                bundle = bundleFromNewCompany;
            }
            
            if (bundle != null)
            {
                Debug.Log($"{actor} decided to purchase stocks of {bundle.company}.");
                PurchaseBundle(bundle);
            }
            else
            {
                Debug.Log($"{actor} could not find any stocks to purchase.");
            }
        }
        
        /// <summary>
        /// Returns the first affordable bundle, in list order, or null.
        /// </summary>
        private CompanyShareBundle FindAffordableBundleFromOwnCompany()
        {
            _tempBundles.Clear();
            GetBundlesOwnedByCompetition(_tempBundles);
            
            if (CanAffordAnyBundle(_tempBundles, out var bundle))
            {
                return bundle;
            }
            
            return null;
        }

        /// <summary>
        /// Collects at most one candidate per other IPlayer actor, skipping this actor and actors
        /// that are not players. ALREADY_OWNED_COMPANY keeps players for which GetOwnedBundles
        /// yields bundles, and NEW_COMPANY keeps those for which it yields none.
        /// </summary>
        private CompanyShareBundle FindAffordableBundle(FindAfforableBundleBehaviour behaviour)
        {
            _tempAffordableBundles.Clear();
            foreach (IActor player in ManagerBehaviour<ActorManager>.instance.actors)
            {
                if (actor == player || !(player is IPlayer otherPlayer))
                {
                    continue;
                }
                
                _tempBundles.Clear();
                GetOwnedBundles(otherPlayer, _tempBundles);
                if (behaviour == FindAfforableBundleBehaviour.ALREADY_OWNED_COMPANY && _tempBundles.Count > 0 ||
                    behaviour == FindAfforableBundleBehaviour.NEW_COMPANY && _tempBundles.Count == 0)
                {
                    // Only the first bundle of that player not owned by this actor is examined;
                    // the break ends the loop whether or not that bundle was affordable.
                    foreach (CompanyShareBundle bundle in otherPlayer.Get<CompanySharesAgent>().bundles)
                    {
                        if (bundle.owner == actor)
                        {
                            continue;
                        }
                        
                        if (CanAffordBundle(bundle))
                        {
                            _tempAffordableBundles.Add(bundle);
                        }
                        
                        break;
                    }
                }
            }

            if (_tempAffordableBundles.Count == 0)
            {
                return null;
            }
            
            return _tempAffordableBundles.RandomItem(false);
        }

        private void PurchaseBundle(CompanyShareBundle bundle)
        {
            bundle.Purchase(actor);
        }

        public bool CanAffordBundle(CompanyShareBundle bundle)
        {
            // Affordability is relative and does not look at cash. A bundle qualifies when its
            // price is at most bundlePriceThreshold times the price of this agent's first bundle,
            // rounded. With that price at 1000 and a threshold of 0.2, the limit is 200, so 200
            // passes and 201 fails. The agent's bundles list must not be empty.
            return bundle.GetPrice() <= Mathf.RoundToInt(GetBundlePrice(bundles[0]) * bundlePriceThreshold);
        }

        /// <summary>
        /// Stops at the first affordable entry; affordableBundle stays null when nothing qualifies
        /// or the list is empty.
        /// </summary>
        public bool CanAffordAnyBundle(List<CompanyShareBundle> bundles, out CompanyShareBundle affordableBundle)
        {
            affordableBundle = null;
            foreach (CompanyShareBundle bundle in bundles)
            {
                if (CanAffordBundle(bundle))
                {
                    affordableBundle = bundle;
                    return true;
                }
            }
            return false;
        }

        private enum FindAfforableBundleBehaviour
        {
            ALREADY_OWNED_COMPANY,
            NEW_COMPANY
        }
    }
}
