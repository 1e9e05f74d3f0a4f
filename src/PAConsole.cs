/*
 * Registers developer console commands that act directly on game systems: time scale, money, tech
 * unlocks, world and PR events, contracts, settlements, product creation and camera zoom. Start
 * adds each command with its argument types, and Awake forwards every message Unity reports
 * through Application.logMessageReceived into the console with a timestamp. Most handlers resolve
 * a typed name against GameData assets or manager singletons, then log an error instead of acting
 * when nothing matches. The zoom command keeps the camera's own limits in private fields between
 * calls so that a second call can restore them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;
using CodeStage.AdvancedFPSCounter;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;
using DevConsole;
using Console = DevConsole.Console;

namespace ProjectAutomata
{
    public class PAConsole : MonoBehaviour
    {
        public GameObject tilePosDebugGameObject;
        public GameObject pathfindingQueryDebugger;

        private void Start()
        {
            Console.AddCommand(new Command<string>("echo", (str) => { Console.Log(str); }));
            // SendMessage calls a method named Evaluate on the components of this same GameObject,
            // passing the typed text.
            Console.AddCommand(new Command<string>("eval", (str) => { SendMessage("Evaluate", str); }));
            // Sets the global time scale directly; for example, 2 doubles game speed and 0 freezes
            // scaled time.
            Console.AddCommand(new Command<float>("hyperspeed", (float scale) => { Time.timeScale = scale; }));
            Console.AddCommand(new Command<float>("smallloan", SmallLoan));
            // Each call flips the tile-coordinate debug object between shown and hidden.
            Console.AddCommand(new Command("coordinates", () => { tilePosDebugGameObject.SetActive(!tilePosDebugGameObject.activeSelf); }));
            // Only switches the pathfinding query debugger on; this command has no way to turn it
            // off.
            Console.AddCommand(new Command("pqd", () => { pathfindingQueryDebugger.SetActive(true); }));

            Console.AddCommand(new Command("force_input_unlock", () => { InputManager.instance.ForceUnlock(); }));
            Console.AddCommand(new Command<string>("trigger_static_event", TriggerStaticEvent));
            Console.AddCommand(new Command<string>("trigger_dynamic_event", TriggerDynamicEvent));
            Console.AddCommand(new Command<string>("trigger_forced_static_event", TriggerStaticEventForced));
            Console.AddCommand(new Command<string>("trigger_pr_event", TriggerPREvent));
            Console.AddCommand(new Command<string>("offer", OfferContract));
            Console.AddCommand(new Command("fps", ToggleFpsCounter));
            Console.AddCommand(new Command("farout", Farout));
            Console.AddCommand(new Command("advance_tutorial", () => ManagerBehaviour<TutorialManager>.instance.AdvanceTutorial(true)));
            Console.AddCommand(new Command<string>("build", Build));
            Console.AddCommand(new Command<string>("advance_town", AdvanceTown));
            // Takes a product asset name and a quantity, in that order.
            Console.AddCommand(new Command<string, int>("create", Create));
            Console.AddCommand(new Command("kill", Kill));
            Console.AddCommand(new Command("reset_help", ResetHelp));
            Console.AddCommand(new Command("force_permit_offer", ForcePermitOffer));
            Console.AddCommand(new Command("unlock_all_tech", UnlockAllTech));
            Console.AddCommand(new Command("force_purchase_shares", ForcePurchaseShares));
            Console.AddCommand(new Command<string>("unlock_tech", UnlockTech));
            Console.AddCommand(new Command<string>("create_top_notification", CreateTopNotification));
        }

        void CreateTopNotification(string notificationText)
        {
	        TopNotificationsBar.CreateSimpleNotification(notificationText, TopNotificationType.Neutral);
        }

        void ForcePurchaseShares()
        {
            var aiPlayers = ManagerBehaviour<AiPlayerManager>.instance.aiPlayers;
            // With no AI players there is nobody to buy shares, so the command does nothing.
            if(aiPlayers.count == 0) return;
            var aiPlayer = aiPlayers.First();
            CompanySharesAgent agent = Player.localPlayer.Get<CompanySharesAgent>();

            // Find a bundle of shares owed by the local player
            CompanyShareBundle selectedShareBundle = null;
            // Takes the first bundle in the agent's list that the local player owns, if there is
            // one.
            foreach (CompanyShareBundle bundle in agent.bundles)
            {
                if (bundle.owner == Player.localPlayer)
                {
                    selectedShareBundle = bundle;
                    break;
                }
            }

            // Sanity check: Make sure there is at least a bundle of shares to purchase
            if (selectedShareBundle == null)
            {
                return;
            }

            // The first AI player buys that bundle.
            agent.PurchaseBundle(aiPlayer, selectedShareBundle);
        }

        void SmallLoan(float amount)
        {
            // Moves the amount from the city's account to the local player's under the cheat
            // category, with no world position attached.
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(State.instance.money, Player.localPlayer.money, amount, ManagerBehaviour<MoneyManager>.instance.cheatCategory);
        }

        void UnlockTech(string techName)
        {
            if (string.IsNullOrEmpty(techName))
            {
                Debug.Log("Can't unlock tech: Tech name required");
                return;
            }

            if (!ManagerBehaviour<TechTreeManager>.instance.isEnabled)
            {
                Debug.Log("Can't unlock tech: Tech tree disabled");
                return;
            }

            List<TechTreeUnlock> unlocks = GameData.instance.GetAssets<TechTreeUnlock>();
            // Linear search by unlock name; only the first exact, case-sensitive match is
            // unlocked.
            foreach (TechTreeUnlock unlock in unlocks)
            {
                if (unlock.unlockName != techName)
                {
                    continue;
                }

                Player.localPlayer.techTree.ForceUnlock(unlock);
                return;
            }

            // Reached only when no unlock carries that name.
            Debug.Log("Can't find tech by name: " + techName);
        }

        void UnlockAllTech()
        {
            if (!ManagerBehaviour<TechTreeManager>.instance.isEnabled)
            {
                Debug.Log("Can't unlock tech: Tech tree disabled");
                return;
            }

            List<TechTreeUnlock> unlocks = GameData.instance.GetAssets<TechTreeUnlock>();
            Player.localPlayer.techTree.ForceUnlocks(unlocks);
            // Hands the list back to ListPool once every unlock has been forced.
            ListPool<TechTreeUnlock>.Return(unlocks);
        }

        void ForcePermitOffer()
        {
            Player.localPlayer.Get<LocalPlayerPurchaseOfferAgent>().DebugForceRandomOffer();
        }

        void ResetHelp()
        {
            ManagerBehaviour<HelpManager>.instance.ResetAll();
        }

        void Kill()
        {
            // Keeps the open building panels whose building has a TownCenter component; the cast
            // uses Unity's bool conversion, which is true only when that component exists.
            foreach (var w in FindObjectsOfType<BuildingPanelViewModel>().Where(m =>
            {
                var t = m.building.GetComponent<TownCenter>();
                return (bool)t;
            }).OrderByDescending(w => w.transform.GetSiblingIndex()))
            {
                var deathManager = w.building.settlement.GetComponent<ISettlementDeathManager>();
                Console.LogInfo($"Destroyed {w.building.settlement.settlementName} settlement.");
                // Settlements without a death manager are skipped after the message has been
                // logged.
                if (deathManager == null)
                {
                    continue;
                }
                deathManager.KillSettlement();
            }
        }

        void Create(string product, int quantity)
        {
            ProductDefinition productDef = GameData.instance.GetAsset<ProductDefinition>(product);
            if (productDef)
            {
                BuildingPanelViewModel[] windows = FindObjectsOfType<BuildingPanelViewModel>();
                // Tries open building panels from the topmost down and fills only the first one
                // that has space.
                foreach (BuildingPanelViewModel w in windows.OrderByDescending(w => w.transform.GetSiblingIndex()))
                {
                    // Try to add quantity
                    int freeSpace = w.building.storage.FreeSpace(productDef, false, true);
                    if (freeSpace > 0)
                    {
                        // Puts as much as fits: with 30 free and 50 requested, 30 are added and a
                        // warning reports the shortfall.
                        int toTake = Mathf.Min(freeSpace, quantity);
                        w.building.storage.Put(productDef, toTake, null);
                        if (toTake < quantity)
                        {
                            Console.LogWarning($"Storage could not take {quantity} {productDef.productName} instead created {toTake} {productDef.productName} and added to {w.building.buildingName}");
                        }
                        else
                        {
                            Console.LogInfo($"Created {toTake} {productDef.productName} and added to {w.building.buildingName}");
                        }
                        // Stops after the first building that accepts anything, even if only part
                        // of the quantity fit.
                        return;
                    }
                }

                Console.LogError("Could not find suitable open building panel.");
            }
            else
            {
                Console.LogError($"Could not find product with name: '{product}'");
            }
        }

        void AdvanceTown(string settlementName)
        {
            SettlementBase settlement = null;
            // An empty name selects a random settlement from those whose advancement can currently
            // start.
            var random = string.IsNullOrEmpty(settlementName);
            if (random)
            {
                settlement = Utils.RandomItem(ManagerBehaviour<SettlementManager>.instance.settlements.Where(s => s.advancement.canAdvance).ToList(), true);
            }
            else
            {
                // Find returns the first settlement with that exact name, or null.
                settlement = ManagerBehaviour<SettlementManager>.instance.settlements.Find(s => s.settlementName == settlementName);
            }

            if (settlement)
            {
                // The advancement is credited to whoever holds the permit for the settlement's
                // region.
                settlement.advancement.StartAdvancement(ManagerBehaviour<PermitManager>.instance.GetPermitOwner(settlement.region));
            }
            else
            {
                Debug.LogError("Could not find settlement " + settlementName);
            }
        }

        void Build(string prefabName)
        {
            // An empty name, or a name with no matching Building asset, does nothing and logs
            // nothing.
            if (string.IsNullOrEmpty(prefabName)) return;

            Building building = GameData.instance.GetAsset<Building>(prefabName);
            if (!building) return;

            // Starts the normal building placement mode with the chosen asset, so the building is
            // placed as in regular play.
            BuildBuildingMode.instance.PrepareAndStart(building);
        }

        void Farout()
        {
            // Fixed zoom range and step applied while far-out mode is active.
            const float fixedZoomStep = 0.3f;
            const float fixedMinZoom = 20f;
            const float fixedMaxZoom = 1000000f;

            var lockMode = ManagerBehaviour<CameraManager>.instance.GetCameraMode<LockedCameraMode>(CameraModeType.LOCKED);
            // The zoom controller and its limits are private, so they are read and written through
            // reflection by field name; the command does nothing if any of those fields cannot be
            // found.
            var zoomControllerField = lockMode.GetType().GetField("zoomController", BindingFlags.NonPublic | BindingFlags.Instance);
            if (zoomControllerField != null)
            {
                var zoomControl = zoomControllerField.GetValue(lockMode) as CameraZoomController;
                var minZoomField = zoomControl.GetType().GetField("_minZoom", BindingFlags.NonPublic | BindingFlags.Instance);
                var maxZoomField = zoomControl.GetType().GetField("_maxZoom", BindingFlags.NonPublic | BindingFlags.Instance);
                var stepField = zoomControl.GetType().GetField("step", BindingFlags.NonPublic | BindingFlags.Instance);
                if (minZoomField != null && maxZoomField != null && stepField != null)
                {
                    // Entering far-out mode keeps the current limits and step so that a later call
                    // can restore them.
                    if (!isFarout)
                    {
                        minZoomCache = (float)minZoomField.GetValue(zoomControl);
                        maxZoomCache = (float)maxZoomField.GetValue(zoomControl);
                        zoomStepCache = (float)stepField.GetValue(zoomControl);
                        // Converts the normalized zoom into an actual zoom value under the old
                        // limits, then re-expresses that value in the wider range so the view does
                        // not jump. With limits 50–250 at 0.5 the value is 150, which becomes
                        // about (150−20)/(1000000−20) ≈ 0.00013.
                        float scale = Mathf.Lerp(minZoomCache, maxZoomCache, zoomControl.normalizedZoom);
                        minZoomField.SetValue(zoomControl, fixedMinZoom);
                        maxZoomField.SetValue(zoomControl, fixedMaxZoom);
                        zoomControl.normalizedZoom = Mathf.InverseLerp(fixedMinZoom, fixedMaxZoom, scale);
                        stepField.SetValue(zoomControl, fixedZoomStep);
                    }
                    else
                    {
                        // Leaving far-out mode writes back the three values saved on entry.
                        minZoomField.SetValue(zoomControl, minZoomCache);
                        maxZoomField.SetValue(zoomControl, maxZoomCache);
                        stepField.SetValue(zoomControl, zoomStepCache);
                    }

                    // Flipped only after the fields were actually written, so the flag matches
                    // whichever limits are in place.
                    isFarout = !isFarout;
                }
            }
        }

        void OfferContract(string productName)
        {
            // Picks a random settlement and offers it a new contract for the named product.
            SettlementBase settlement = Utils.RandomItem(ManagerBehaviour<SettlementManager>.instance.settlements, false);
            var prod = GameData.instance.GetAsset<ProductDefinition>(productName);
            settlement.contracts.OfferNewContract(prod);
        }

        #region Console Stuff

        /// <summary>
        /// Hold the zoom controller's own limits and step while far-out mode replaces them;
        /// isFarout records which set is currently applied.
        /// </summary>
        private float minZoomCache;
        private float maxZoomCache;
        private float zoomStepCache;
        private bool isFarout;

        void Awake()
        {
            // Every Unity log message is copied into the dev console as "[local time] [log type]:
            // message".
            Application.logMessageReceived += (condition, stackTrace, logType) => {
                string setup = "[{0}] [{1}]: {2}";
                Console.Log(string.Format(setup, DateTime.Now.ToString(), logType.ToString(), condition));
            };
        }

        void TriggerPREvent(string eventName)
        {
            // An empty name passes null to StartAuction instead of a definition.
            if(string.IsNullOrEmpty(eventName))
            {
                ManagerBehaviour<PrAndMarketingManager>.instance.StartAuction(null);
                return;
            }
            
            PrAndMarketingAuctionDefinition eventDef = GameData.instance.GetAsset<PrAndMarketingAuctionDefinition>(eventName);
            if(eventDef)
            {
                ManagerBehaviour<PrAndMarketingManager>.instance.StartAuction(eventDef);
            }
            else
            {
                // Reached when no PR auction definition has that name.
                Debug.LogError(string.Format("Could not find event with name {0}", eventName));
            }
        }

        void TriggerDynamicEvent(string eventName)
        {
            // If empty, random event
            if(String.IsNullOrEmpty(eventName))
            {
                Debug.Log("Triggering random dynamic event...");
                ManagerBehaviour<WorldEventManager>.instance.TriggerRandomDynamicEvent(ManagerBehaviour<TimeManager>.instance.today);
            }
            // Else, trigger event with name
            else
            {
                Debug.Log($"Triggering dynamic event: {eventName}");
                // Named dynamic events are raised for the local player.
                ManagerBehaviour<WorldEventManager>.instance.TriggerDynamicEvent(eventName, Player.localPlayer.worldEvents);
            }
        }

        void TriggerStaticEventForced(string eventName)
        {
            // Unlike the unforced variant, the forced command has no random fallback and needs a
            // name.
            if(String.IsNullOrEmpty(eventName))
            {
                Debug.LogError("Can't trigger event: Name required");
            }
            else
            {
                // Takes creation parameters from their pool and sets forceEvent before triggering.
                WorldEventCreationParams param = WorldEventCreationParams.GetFromPool();
                param.forceEvent = true;
                ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(eventName, Player.localPlayer.worldEvents, param);
            }
        }

        void TriggerStaticEvent(string eventName)
        {
            // An empty name picks a random static event for today's date; otherwise the named
            // event is raised for the local player.
            if(String.IsNullOrEmpty(eventName))
            {
                ManagerBehaviour<WorldEventManager>.instance.TriggerRandomStaticEvent(ManagerBehaviour<TimeManager>.instance.today);
            }
            else
            {
                ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(eventName, Player.localPlayer.worldEvents);
            }
        }

        void ToggleFpsCounter()
        {
            var afpsCounter = FindObjectOfType<AFPSCounter>();
            if (afpsCounter)
            {
                // Disabled switches to Normal; every other operation mode switches to Disabled.
                if (afpsCounter.OperationMode == OperationMode.Disabled)
                {
                    afpsCounter.OperationMode = OperationMode.Normal;
                }
                else
                {
                    afpsCounter.OperationMode = OperationMode.Disabled;
                }
            }
        }
        #endregion
    }
}
