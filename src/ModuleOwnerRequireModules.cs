namespace ProjectAutomata
{
    /// <summary>
    /// Checks if the building has at least one module.
    /// </summary>
    public class ModuleOwnerRequireModules : BuildingRequirement
    {
        private ModuleOwner _moduleOwner;

        protected override void Awake()
        {
            base.Awake();

            _moduleOwner = GetComponent<ModuleOwner>();
        }

        public override bool IsRequirementMet()
        {
            // Fails while the owner has no modules at all.
            return _moduleOwner.moduleCount > 0;
        }
    }
}
