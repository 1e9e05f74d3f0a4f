/*
 * Empties the vehicle's own storage into a target storage in a single step. Each product is
 * offered with the fleet owner as actor, and whatever the target refuses is collected in a pooled
 * list. When allowOverflow is set and the target has a StorageOverflow component, that remainder
 * is put there. The vehicle storage is then cleared in every case. All of this happens in
 * StartTask; the inherited UpdateTask returns false, so the task ends on its first Update.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class DropoffAllTask : Task
    {
        private IProductStorage productStorage;
        private bool allowOverflow;

        public DropoffAllTask(IProductStorage target, bool allowOverflow = false)
        {
            productStorage = target;
            this.allowOverflow = allowOverflow;
        }

        protected override void StartTask()
        {
            IProductStorage storage = vehicle.GetComponent<IProductStorage>();

            ProductList overflow = ProductList.GetPooled();
            foreach (Product product in storage)
            {
                int putAmount = productStorage.Put(product.definition, product.amount, vehicle.fleet.owner);
                if (putAmount < product.amount)
                {
                    // With 10 units carried and 7 accepted, 3 are recorded as overflow.
                    overflow.Add(product.definition, product.amount - putAmount);
                }
            }

            if (allowOverflow)
            {
                // The target storage has to be a MonoBehaviour for this cast; any other
                // IProductStorage would throw here.
                StorageOverflow overflowStorage = ((MonoBehaviour)productStorage).GetComponent<StorageOverflow>();
                if (overflowStorage != null)
                {
                    overflowStorage.Put(overflow);
                }
            }

            // Clearing after the loop avoids changing the storage while it is being enumerated.
            storage.Clear();
            ProductList.ReturnPooled(overflow);
        }
    }
}
