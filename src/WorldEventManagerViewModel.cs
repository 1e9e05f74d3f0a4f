/*
 * Keeps the list of world event entries the player sees in step with the local player's static and
 * dynamic events and with the PR and marketing events of settlements. At world ready it subscribes
 * to those sources and replays the events already active; on destroy it unsubscribes. Each event
 * gets a view model chosen by its kind and data. The format strings held here also feed the effect
 * descriptions and tag names of those view models.
 */
using UnityEngine;
using System.Collections.Generic;
using SVGImporter;

namespace ProjectAutomata
{
    public class WorldEventManagerViewModel : MonoBehaviour, IWorldReadyListener
    {
        /// <summary>
        /// Editable text formats passed to string.Format; "{0:+0;-#}" writes a sign before the
        /// number, so 20 shows as "+20", -5 as "-5" and 0 as "+0".
        /// </summary>
        [System.Serializable]
        public class UiLocalizedText
        {
            public TagNamesMap tagNames;

            [TextArea]
            public string allBuildings = "Buildings";
            [TextArea]
            public string dispatchCostEffectFormat = "Dispatch cost {0:+0;-#}%";
            [TextArea]
            public string networkSpeedEffectFormat = "{0} speed {1:+0;-#}%";
            [TextArea]
            public string productPriceEffectFormat = "{0} price {1:+0;-#}%";
            [TextArea]
            public string productionEffectFormat = "{0} efficiency {1:+0;-#}%";
            [TextArea]
            public string upkeepEffectFormat = "Upkeep {0:+0;-#}%";
            [TextArea]
            public string recipeProductionEffectFormat = "{0} production {1:+0;-#}%";
            [TextArea]
            public string buildingCostEffectFormat = "{0} cost {1:+0;-#}%";
            [TextArea]
            public string demandEffectFormat = "{0} demand {1:+0;-#}%";
            [TextArea]
            public string fineEffectFormat = "Fine {0}";
            [TextArea]
            public string grantEffectFormat = "Grant {0}";
            [TextArea]
            public string permitCostEffectFormat = "Permits Cost {0:+0;-#}%";
            [TextArea]
            public string loanInterestEffectFormat = "Loans Interest {0:+0;-#}%";
            [TextArea]
            public string stateSoldProductsPriceEffectFormat = "State Import {0:+0;-#}%";
            [TextArea]
            public string stateBoughtProductsPriceEffectFormat = "State Export {0:+0;-#}%";
            [TextArea]
            public string prEvent = "{0} PR Event";
            [TextArea]
            public string populationEffectFormat = "{0} population {1:+0;-#}%";
            [TextArea]
            public string stronger = "{0} (Stronger)";
            [TextArea]
            public string weaker = "{0} (Weaker)";
        }

        /// <summary>
        /// Lets an ended event remove exactly its own view model; PR entries are kept only in the
        /// list, not here.
        /// </summary>
        private readonly IDictionary<WorldEventBase, WorldEventViewModel>
            _eventToViewModel = new Dictionary<WorldEventBase, WorldEventViewModel>();
        /// <summary>
        /// Holds every shown entry in order of activation, PR entries included.
        /// </summary>
        public List<WorldEventViewModel> worldEvents = new List<WorldEventViewModel>();

        public SVGAsset prEventIcon;

        /// <summary>
        /// Compared by reference with an event's data to pick a specialised view model.
        /// </summary>
        [GameDataObjectProperty(typeof(StaticWorldEventData))]
        public StaticWorldEventData townAdvancementEvent;

        [GameDataObjectProperty(typeof(StaticWorldEventData))]
        public StaticWorldEventData shareBundleAcquiredEvent;

        public UiLocalizedText uiLocalizedText;

        /// <summary>
        /// Needs the local player and the settlement manager to exist when called.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            Player.localPlayer.worldEvents.eventActivated += OnEventActivated;
            Player.localPlayer.worldEvents.eventEnded += OnEventEnded;

            // Replays the events that are already active, so the list matches the current state
            // and not only later activations.
            foreach (var worldEvent in Player.localPlayer.worldEvents.GetActiveStaticEvents())
            {
                OnEventActivated(worldEvent);
            }

            foreach (var dynamicWorldEvent in Player.localPlayer.worldEvents.GetActiveDynamicEvents())
            {
                OnEventActivated(dynamicWorldEvent);
            }

            // Subscribes to each settlement's PR source if it has one; an active PR event is
            // replayed only when loading a savegame.
            foreach (var settlementBase in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                var source = settlementBase.Get<PrAndMarketingEventSource>();
                if (source)
                {
                    source.onEventActivatedEvent += OnPrEventActivated;
                    source.onEventDeactivatedEvent += OnPrEventEnded;

                    if (isLoadedFromSavegame && source.activeEvent != null)
                    {
                        OnPrEventActivated(source.activeEvent, settlementBase as Settlement, source.targetedActor);
                    }
                }
            }
        }

        void OnDestroy()
        {
            // Both guards skip unsubscribing when the player or the settlement manager no longer
            // exists.
            if (Player.localPlayer)
            {
                Player.localPlayer.worldEvents.eventActivated -= OnEventActivated;
                Player.localPlayer.worldEvents.eventEnded -= OnEventEnded;
            }
            if (ManagerBehaviour<SettlementManager>.instance)
            {
                foreach (var settlementBase in ManagerBehaviour<SettlementManager>.instance.settlements)
                {
                    var source = settlementBase.Get<PrAndMarketingEventSource>();
                    if (source)
                    {
                        source.onEventActivatedEvent -= OnPrEventActivated;
                        source.onEventDeactivatedEvent -= OnPrEventEnded;
                    }
                }
            }
        }

        /// <summary>
        /// Collapses every entry first, so at most one stays expanded. While a tutorial runs and
        /// the event has data, an opened-notification event is dispatched with that data.
        /// </summary>
        public void Expand(WorldEventViewModel e)
        {
            CollapseAll();
            e.expanded = true;

            if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive && e.worldEvent.data)
               ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new WorldEventNotificationOpenedEvent(e.worldEvent.GetData<StaticWorldEventData>()));
        }

        public void CollapseAll()
        {
            foreach (var worldEvent in worldEvents)
            {
                worldEvent.expanded = false;
            }
        }

        /// <summary>
        /// Goes through the tag map in the localised texts, which falls back to the tag's own name.
        /// </summary>
        public string GetTagName<T>(Tag<T> tag) where T : Tag<T>
        {
            return uiLocalizedText.tagNames.GetTagName(tag);
        }

        void OnEventActivated(WorldEventBase worldEvent)
        {
            var viewModel = GetViewModelForEvent(worldEvent);
            worldEvents.Add(viewModel);
            // Stores the same view model under the event so OnEventEnded can find it.
            _eventToViewModel[worldEvent] = viewModel;
        }

        /// <summary>
        /// Dynamic events get the dynamic view model; static events matching the town advancement
        /// or share bundle data get their own view models, and other static events the generic one.
        /// </summary>
        WorldEventViewModel GetViewModelForEvent(WorldEventBase worldEvent)
        {
            if (worldEvent is DynamicWorldEvent)
            {
                return new DynamicWorldEventViewModel(worldEvent as DynamicWorldEvent, uiLocalizedText);
            }
            else if (worldEvent is StaticWorldEvent)
            {
                var staticEvent = worldEvent as StaticWorldEvent;
                if (worldEvent.data == townAdvancementEvent)
                {
                    return new SettlementAdvancementWorldEventViewModel(staticEvent);
                }
                else if (worldEvent.data == shareBundleAcquiredEvent)
                {
                    return new ShareBundleAcquiredWorldEventViewModel(staticEvent);
                }

                return new GenericWorldEventViewModel(staticEvent, this);
            }

            // Any other kind of event gets no view model.
            return null;
        }

        void OnEventEnded(WorldEventBase worldEvent)
        {
            // The event must be in the map, because the indexer throws KeyNotFoundException for an
            // unknown event.
            worldEvents.Remove(_eventToViewModel[worldEvent]);
            _eventToViewModel.Remove(worldEvent);
        }

        void OnPrEventActivated(PrAndMarketingEvent e, Settlement settlement, IActor actor)
        {
            // Only the local player's PR events with a non-zero duration are shown.
            if (actor != Player.localPlayer || e.duration == 0)
                return;

            // The entry's name uses the prEvent format, which the entry fills with the settlement
            // name.
            worldEvents.Add(new PrAndMarketingWorldEventViewModel(uiLocalizedText.prEvent, prEventIcon, settlement, e));
        }

        void OnPrEventEnded(PrAndMarketingEvent prAndMarketingEvent, Settlement settlement, IActor actor)
        {
            // Only the actor is checked here, so an end for an event the zero-duration rule kept
            // out simply removes nothing.
            if (actor != Player.localPlayer)
                return;

            // Removes every PR entry that refers to this exact event object.
            worldEvents.RemoveAll(e => e is PrAndMarketingWorldEventViewModel && ((PrAndMarketingWorldEventViewModel)e).prAndMarketingEvent == prAndMarketingEvent);
        }

        private void Awake()
        {
            // Builds the tag name map before any description asks for it.
            uiLocalizedText.tagNames.Initialize();
        }

        public string GetEffectDescriptionFormat(WorldEventEffectType effectType)
        {
            Debug.Log($"GetEffectDescriptionFormat {effectType}");
            // Types with no format listed here get an empty string, which gives them empty effect
            // text.
            switch (effectType)
            {
                case WorldEventEffectType.Demand:
                    return uiLocalizedText.demandEffectFormat;
                case WorldEventEffectType.DispatchCost:
                    return uiLocalizedText.dispatchCostEffectFormat;
                case WorldEventEffectType.NetworkSpeed:
                    return uiLocalizedText.networkSpeedEffectFormat;
                case WorldEventEffectType.ProductPrice:
                    return uiLocalizedText.productPriceEffectFormat;
                case WorldEventEffectType.BuildingEfficiency:
                    return uiLocalizedText.productionEffectFormat;
                case WorldEventEffectType.Upkeep:
                    return uiLocalizedText.upkeepEffectFormat;
                case WorldEventEffectType.RecipeProduction:
                    return uiLocalizedText.recipeProductionEffectFormat;
                case WorldEventEffectType.BuildingCost:
                    return uiLocalizedText.buildingCostEffectFormat;
                case WorldEventEffectType.Fine:
                    return uiLocalizedText.fineEffectFormat;
                case WorldEventEffectType.Grant:
                    return uiLocalizedText.grantEffectFormat;
                case WorldEventEffectType.PermitCost:
                    return uiLocalizedText.permitCostEffectFormat;
                case WorldEventEffectType.LoanIntereset:
                    return uiLocalizedText.loanInterestEffectFormat;
                case WorldEventEffectType.StateSoldProductsPrice:
                    return uiLocalizedText.stateSoldProductsPriceEffectFormat;
                case WorldEventEffectType.StateBoughtProductsPrice:
                    return uiLocalizedText.stateBoughtProductsPriceEffectFormat;
                case WorldEventEffectType.Population:
                    return uiLocalizedText.populationEffectFormat;
                default:
                    return string.Empty;
            }
        }

    }
}
