/*
 * Options for creating a world event, handed out from a shared pool. RecycleInPool resets every
 * field to its default before returning the instance, so callers must not keep using parameters
 * after recycling them.
 */
namespace ProjectAutomata
{
    public class WorldEventCreationParams
    {
        public Region             region;
        public bool               permanent;
        public bool               forceEvent;
        
        /// <summary>
        /// Building which can be spawned due to this event (Example: Slaughterhouse with Animal Diseases event)
        /// </summary>
        public WorldEventEffectBuildSettings[] settings;
        /// <summary>
        /// Both multipliers default to 1.
        /// </summary>
        public float modifierMult = 1f;
        public float durationMult = 1f;
        
        public WorldEventEffectData[] additionalEffects;

        public WorldEventCreationParams()
        {
            ResetVariablesToDefault();
        }

        private void ResetVariablesToDefault()
        {
            // This reset is called by the constructor and again on recycling, so instances from
            // the pool always start at these defaults.
            region                   = null;
            permanent                = false;
            forceEvent               = false;
            settings                 = null;
            modifierMult             = 1f;
            durationMult             = 1f;
            additionalEffects        = null;
        }

        private static readonly Pool<WorldEventCreationParams> _pool = new Pool<WorldEventCreationParams>(3, null);
        
        public static WorldEventCreationParams GetFromPool()
        {
            return _pool.Get(16);
        }

        public static void RecycleInPool(WorldEventCreationParams parameters)
        {
            // The instance is reset before it re-enters the pool, so the next caller gets clean
            // values.
            parameters.ResetVariablesToDefault();
            _pool.Recycle(parameters);
        }
    }
}
