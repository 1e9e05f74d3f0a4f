/*
 * Keeps a list of request view models matched to the endpoint's requests on every Update. Models
 * are reused by index and rebound to the endpoint each frame. One extra trailing model with a null
 * request acts as the empty slot for adding a request. Pull from the endpoint can be switched on
 * or off.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class LogisticRequestsPanelViewModel : BuildingPanelModuleViewModel
    {
        public LogisticNetworkEndpoint endpoint =>
            building ? _endpoint.Get(building) : null;

        public MultiModuleOwner logisticsOwner =>
            building ? _logisticsOwner.Get(building) : null;

        public bool isPullDisabled => endpoint?.isPullDisabled ?? false;

        private LazyComponentRef<LogisticNetworkEndpoint> _endpoint;
        private LazyComponentRef<MultiModuleOwner> _logisticsOwner;
        private readonly List<LogisticRequestViewModel> _requests = new List<LogisticRequestViewModel>();
        public List<LogisticRequestViewModel> requests => _requests;

        public void DisablePullFromEndpoint()
        {
            endpoint?.SetPullStatus(false);
        }

        public void EnablePullFromEndpoint()
        {
            endpoint?.SetPullStatus(true);
        }

        private void Update()
        {
            UpdateRequests();
        }

        private void UpdateRequests()
        {
            // Assumes the panel's building has an endpoint; a null endpoint is dereferenced here.
            var allRequests = endpoint.requests;
            // The extra slot means 3 requests give 4 models.
            var requestLength = allRequests.count + 1;
            // Surplus models are removed from the end so surviving indices keep their models.
            for (var i = requests.Count - 1; i >= requestLength; i--)
                requests.RemoveAt(i);

            for (var i = 0; i < requestLength; ++i)
            {
                var request = i >= allRequests.count ? null : allRequests[i];
                var model = i < requests.Count ? requests[i] : null;
                if (model == null)
                {
                    model = new LogisticRequestViewModel();
                    requests.Add(model);
                }

                model.endpoint = endpoint;
                model.request = request;
                model.context = LogisticRequestViewModelContext.REQUESTS_MODULE;
            }
        }
    }
}
