/*
 * Moves a reserved product amount from the vehicle into a storage. The parameterless constructor
 * plus Setup lets one instance be configured again for each job. UpdateTask pulls the product from
 * the vehicle, up to the maximum, then puts into the target storage through the reservation
 * handle, all within one Update.
 */
namespace ProjectAutomata
{
    public class DropoffTask : Task
    {
        private IProductStorage _storage;
        private ProductDefinition _product;
        private int _maxProductAmount;
        private StorageReservationHandle _reservation;

        public DropoffTask(IProductStorage storage, ProductDefinition product, int maxProductAmount, StorageReservationHandle reservation)
        {
            Setup(storage, product, maxProductAmount, reservation);
        }

        public DropoffTask()
        {
        }

        public void Setup(IProductStorage storage, ProductDefinition product, int maxProductAmount, StorageReservationHandle reservation)
        {
            _storage = storage;
            _product = product;
            _maxProductAmount = maxProductAmount;
            _reservation = reservation;
        }

        protected override bool UpdateTask()
        {
            // Pull all of the products
            int amountFromVehicle = vehicle.productStorage.Pull(_product, _maxProductAmount);
            // Drop them off
            _storage.Put(_reservation);
            // Returning false makes Task.Update call EndTask right away, so the transfer runs
            // exactly once per start.
            return false;
        }
    }
}
