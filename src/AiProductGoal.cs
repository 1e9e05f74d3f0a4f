/*
 * Abstract product goal: a product and the building it should reach, both saved in savegames.
 * Subclasses give whether the goal is met, its daily need and its urgency for a player. The
 * parameterless constructor leaves both fields null.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public abstract class AiProductGoal
    {
        [SavegameSerialized]
        protected ProductDefinition _product;
        [SavegameSerialized]
        protected BuildingLogistics _destination;
        
        protected AiProductGoal()
        {
            // Nop
        }

        protected AiProductGoal(ProductDefinition product, BuildingLogistics destination)
        {
            _product = product;
            _destination = destination;
        }

        public ProductDefinition product
        {
            get => _product;
            set => _product = value;
        }

        public BuildingLogistics destination
        {
            get => _destination;
            set => _destination = value;
        }

        public abstract bool IsSatisfied(AiPlayer player);

        public abstract float GetDailyNeed(AiPlayer player);
        
        public abstract float GetUrgency(AiPlayer player);
    }
}
