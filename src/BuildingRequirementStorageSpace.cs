namespace ProjectAutomata
{
    /// <summary>
    /// Checks if the gatherer storage is not full.
    /// </summary>
    public class BuildingRequirementStorageSpace : BuildingRequirement
    {
        private IProductStorage _storage;

        protected override void Awake()
        {
            base.Awake();

            _storage = GetComponent<IProductStorage>();
        }

        public override bool IsRequirementMet()
        {
            // Met while any space is left at all, even space for only one unit.
            return _storage.FreeSpace() > 0;
        }
    }
}
