/*
 * Defines immutable event payload structs, each storing its constructor arguments in readonly
 * fields that name the actors, products, buildings or world events involved.
 */
namespace ProjectAutomata.Events
{
    /// <summary>
    /// Carries the mined resource node and the actor recorded as its owner.
    /// </summary>
    public struct MineResourceEvent
    {
        public readonly ResourceNode resourceNode;
        public readonly IActor owner;

        public MineResourceEvent(ResourceNode resourceNode, IActor owner)
        {
            this.resourceNode = resourceNode;
            this.owner = owner;
        }
    }


    /// <summary>
    /// Carries only the actor whose pollution efficiency reached the critical state.
    /// </summary>
    public struct PollutionEfficiencyCriticalEvent
    {
        public readonly IActor actor;

        public PollutionEfficiencyCriticalEvent(IActor actor)
        {
            this.actor = actor;
        }
    }

    /// <summary>
    /// Carries the product whose request was served zero and the actor it concerns.
    /// </summary>
    public struct RequestZeroServedEvent
    {
        public readonly ProductDefinition productDefinition;
        public readonly IActor owner;

        public RequestZeroServedEvent(ProductDefinition productDefinition, IActor owner)
        {
            this.owner = owner;
            this.productDefinition = productDefinition;
        }
    }

    /// <summary>
    /// Carries the residential building that died.
    /// </summary>
    public struct ResidentialBuildingDeathEvent
    {
        public readonly Building building;

        public ResidentialBuildingDeathEvent(Building building)
        {
            this.building = building;
        }
    }

    /// <summary>
    /// Carries the world event that was activated and the agent it applies to.
    /// </summary>
    public struct WorldEventActivatedEvent
    {
        public readonly WorldEventBase activatedEvent;
        public readonly IWorldEventAgent agent;

        public WorldEventActivatedEvent(WorldEventBase activatedEvent, IWorldEventAgent agent)
        {
            this.activatedEvent = activatedEvent;
            this.agent = agent;
        }
    }

}
