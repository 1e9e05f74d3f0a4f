/*
 * View models that present a world event to the UI. The abstract base holds the shared text, icon,
 * difficulty and effect flags. Dynamic events add objective and result panels, and static events
 * add a display name and a camera jump to affected buildings. GenericWorldEventViewModel builds
 * one effect view model per effect and gets localized strings and tag names from its parent
 * manager view model. Calling MoveCamera repeatedly cycles through the matching buildings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SVGImporter;

namespace ProjectAutomata
{
public class DynamicWorldEventViewModel : WorldEventViewModel
{
    private WorldEventObjectiveViewModel _objective;
    private WorldEventResultViewModel _positiveResult;
    private WorldEventResultViewModel _negativeResult;

    /// <summary>
    /// The objective view model and both result view models are built once, from the event's data.
    /// </summary>
    public DynamicWorldEventViewModel(DynamicWorldEvent dynamicWorldEvent, WorldEventManagerViewModel.UiLocalizedText localizations) : base(dynamicWorldEvent)
    {
        var eventData = dynamicWorldEvent.GetData<DynamicWorldEventData>();
        _positiveResult = new WorldEventResultViewModel(eventData.positiveEffect, localizations);
        _negativeResult = new WorldEventResultViewModel(eventData.negativeEffect, localizations);
        _objective = new WorldEventObjectiveViewModel(eventData.objective, dynamicWorldEvent);
    }

    public override bool hasObjectives => true;
    public override bool hasResults => true;
    public override WorldEventObjectiveViewModel objective => _objective;
    public override WorldEventResultViewModel positiveResult => _positiveResult;
    public override WorldEventResultViewModel negativeResult => _negativeResult;
    public override void MoveCamera() { }
}

public class GenericWorldEventViewModel : WorldEventViewModel
{
    private string _displayName;
    /// <summary>
    /// Position in the building list where the next MoveCamera search starts. It can run past the
    /// end of the list and is wrapped by the modulo.
    /// </summary>
    private int _nextTargetBuildingIndex;
    
    public GenericWorldEventViewModel(StaticWorldEvent worldEvent, WorldEventManagerViewModel parentViewModel) : base(worldEvent)
    {
        this.parentViewModel = parentViewModel;
        foreach (var effect in eventEffects)
        {
            effects.Add(new WorldEventEffectViewModel(effect, this));
        }
    }

    /// <summary>
    /// When the event is not a static event, a new empty list is returned, so loops over it do
    /// nothing.
    /// </summary>
    private List<WorldEventEffect> eventEffects => (worldEvent as StaticWorldEvent)?.effects ?? new List<WorldEventEffect>();
    public WorldEventManagerViewModel parentViewModel { get; set; }

    public override string eventName
    {
        get
        {
            // An empty name is not cached, so it is rebuilt on every read.
            if (string.IsNullOrEmpty(_displayName))
            {
                _displayName = GetDisplayName();
            }
            return _displayName;
        }
    }

    public string allBuildingsString => parentViewModel.uiLocalizedText.allBuildings;
    public string GetTagName<T>(Tag<T> tag) where T : Tag<T>
    {
        return parentViewModel.GetTagName(tag);
    }

    public override void MoveCamera()
    {
        Region targetedRegion = null;
        // The first effect that has a region decides the region. If no effect has one, buildings
        // in any region are accepted.
        foreach (var effect in eventEffects)
        {
            targetedRegion = effect.region;
            if (targetedRegion != null)
            {
                break;
            }
        }
        
        List<Building> buildings = ManagerBehaviour<BuildingManager>.instance.buildingsList;
        // A pooled set of the buildings listed by all effects, handed back to the pool at the end.
        var affectedBuildings = HashSetPool<ProjectAutomata.Building>.Get();
        foreach (var effect in eventEffects)
        {
            foreach (var building in effect.buildings)
            {
                affectedBuildings.Add(building);
            }
        }
        
        ProjectAutomata.Building first = null;
                                                        
        for (int i = 0; i < buildings.Count; i++)
        {
            // Scans in a circle from the saved start. With 5 buildings and a start of 3, the order
            // is 3, 4, 0, 1, 2. A match at 4 stores 5, which wraps to 0 on the next call, so
            // repeated calls step through the matching buildings.
            var index = (i + _nextTargetBuildingIndex) % buildings.Count;
            var building = buildings[index];
                            
            if (building.buildingOwner != Player.localPlayer)
            {
                continue;
            }
                            
            if (targetedRegion != null && building.region != targetedRegion)
            {
                continue;
            }
                            
            // Each building's prefab is looked up in the set, so the buildings listed by effects
            // are matched against prefabs.
            if (!affectedBuildings.Contains(building.prefab))
            {
                continue;
            }

            first = building;
            _nextTargetBuildingIndex = index + 1;
            break;
        }

        // When no building matches, the camera goes to the targeted region's regional building
        // instead.
        if (first == null && targetedRegion != null)
        {
            first = targetedRegion.regionalBuilding;
        }

        if (first != null)
        {
            ManagerBehaviour<CameraManager>.instance.LookAt(first, LookAtMovementType.ANIMATED);
        }
        
        HashSetPool<ProjectAutomata.Building>.Return((affectedBuildings));
    }

    private string GetDisplayName ()
    {
        if ( worldEvent == null || worldEvent.data == null )
        {
            // With no event or no data, the name is empty, and eventName does not cache an empty
            // name.
            _displayName = string.Empty;
            return _displayName;
        }

        // An event with several effects just uses its plain event name.
        if ( eventEffects.Count > 1 )
        {
            return worldEvent.data.eventName;
        }

        string argument = null;
        if (eventEffects.Count > 0 )
        {
            var firstEffect = eventEffects[0];

            // A single effect adds its only product, building or recipe name in parentheses after
            // the event name. Any other effect type, or a count other than one, leaves argument
            // null.
            switch (firstEffect.data.type)
            {
                case WorldEventEffectType.ProductPrice:
                case WorldEventEffectType.Demand:
                    if (firstEffect.products.Count == 1)
                    {
                        argument = firstEffect.products.First().productName;
                    }
                    break;
                    
                case WorldEventEffectType.BuildingEfficiency:
                case WorldEventEffectType.Upkeep:
                case WorldEventEffectType.BuildingCost:
                    if (firstEffect.buildings.Count == 1)
                    {
                        argument = firstEffect.buildings.First().buildingName;
                    }
                    break;
                    
                case WorldEventEffectType.RecipeProduction:
                    if (firstEffect.recipes.Count == 1)
                    {
                        argument = firstEffect.recipes.First().Title;
                    }
                    break;
            }
        }

        if (argument == null)
        {
            return worldEvent.data.eventName;
        }
        return string.Format("{0} ({1})", worldEvent.data.eventName, argument);
    }

    public string GetEffectDescriptionFormat (WorldEventEffectType effectType)
    {
        return parentViewModel.GetEffectDescriptionFormat(effectType);
    }
}

    public abstract class WorldEventViewModel
    {
        public WorldEventBase worldEvent { get; set; }

        protected WorldEventViewModel(WorldEventBase worldEvent)
        {
            this.worldEvent = worldEvent;
        }

        public virtual string eventName
        {
            get { return worldEvent?.data?.eventName; }
        }

        public virtual SVGAsset icon
        {
            get { return worldEvent?.data?.icon; }
        }
        
        public virtual string eventDescription
        {
            get { return worldEvent?.data?.description; }
        }

        public virtual WorldEventType eventType
        {
            // Falls back to Good when any step is null, in which case easy is true.
            get { return worldEvent?.GetData<StaticWorldEventData>()?.type ?? WorldEventType.Good; }
        }

        public bool easy
        {
            get { return eventType == WorldEventType.Good; }
        }

        public bool medium
        {
            get { return eventType == WorldEventType.Neutral; }
        }

        public bool hard
        {
            get { return eventType == WorldEventType.Bad; }
        }

        public bool enhancedEffects
        {
            // Only the first effect's multiplier counts: above 1 means enhanced, below 1 means
            // weakened, exactly 1 means neither. With no effects, both flags are false.
            get { return effects.Count > 0 ? effects[0].effect.modifierMultiplier > 1 : false; }
        }

        public bool weakenedEffects
        {
            get { return effects.Count > 0 ? effects[0].effect.modifierMultiplier < 1 : false; }
        }

        public List<WorldEventEffectViewModel> effects { get; } = new List<WorldEventEffectViewModel>();
        public bool hasEffects
        {
            get { return effects.Count > 0; }
        }

        public bool expanded { get; set; }

        /// <summary>
        /// Defaults for events that have no results or objectives. DynamicWorldEventViewModel
        /// overrides all of them.
        /// </summary>
        public virtual bool hasResults { get { return false; } }
        public virtual WorldEventResultViewModel positiveResult { get { return null; } }
        public virtual WorldEventResultViewModel negativeResult { get { return null; } }

        public virtual bool hasObjectives { get { return false; } }
        public virtual WorldEventObjectiveViewModel objective { get { return null; } }

        public abstract void MoveCamera();
    }
}
