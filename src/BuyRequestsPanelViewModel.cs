/*
 * Keeps one BuyRequestViewModel per request of the building's wholesaler, plus one trailing entry
 * with a null request that serves as the empty slot for adding a new one. Each Update trims
 * surplus entries from the end and rebinds the rest in place. E.g. two requests give three view
 * models, the last one empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class BuyRequestsPanelViewModel : BuildingPanelModuleViewModel
    {
        private LazyComponentRef<Wholesaler> _wholesaler;

        public Wholesaler wholesaler => !building ? null : this._wholesaler.Get(building);

        public List<BuyRequestViewModel> requests { get; } = new List<BuyRequestViewModel>();

        private void Update()
        {
            this.UpdateRequests();
        }

        private void UpdateRequests()
        {
            List<BuyRequest> buyRequests = wholesaler.requests;
            int max = buyRequests.Count + 1;
            for (int i = this.requests.Count - 1; i >= max; i--)
            {
                this.requests.RemoveAt(i);
            }
            for(int i = 0; i < max; i++)
            {
                BuyRequest request = i >= buyRequests.Count ? null : buyRequests[i];
                BuyRequestViewModel vm;
                if (i < this.requests.Count)
                {
                    vm = this.requests[i];
                }
                else
                {
                    vm = new BuyRequestViewModel();
                    this.requests.Add(vm);
                }
                vm.wholesaler = wholesaler;
                vm.request = request;
            }
        }
    }
}
