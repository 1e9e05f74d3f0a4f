/*
 * Moves a reserved product amount from a storage into the vehicle. As with the drop-off, the
 * instance can be configured again through Setup. UpdateTask pulls through the reservation and
 * puts the amount it gets into the vehicle's storage, then finishes in the same Update.
 */
namespace ProjectAutomata
{
    public class PickupTask : Task
    {
        private IProductStorage _storage;
        private ProductDefinition _product;
        private int _maxProductAmount;
        private StorageReservationHandle _reservation;

        public PickupTask(IProductStorage storage, ProductDefinition product, int maxProductAmount, StorageReservationHandle reservation)
        {
            Setup(storage, product, maxProductAmount, reservation);
        }

        public PickupTask()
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
            int pullableAmount = _storage.Pull(_reservation);
            // The vehicle receives exactly what the pull returned; for example, a pull of 4
            // against a larger reservation puts 4.
            vehicle.productStorage.Put(_product, pullableAmount);
            return false;
        }
    }
}
