/*
 * Reports whether the panel's building has a Factory component and that factory's progress, with 0
 * otherwise. The progress bar is shown only for factories.
 */
namespace ProjectAutomata
{
    public class OutputTabViewModel : BuildingPanelModuleViewModel
    {
        private LazyComponentRef<Factory> _factory;

        private Factory factory =>
            !building ? null : _factory.Get(building);

        public bool isFactory => factory;

        public float factoryProgress
        {
            get
            {
                if (!factory)
                    return 0;
                else
                    return factory.currentProgress;
            }
        }

        public bool progressBarVisible => isFactory;
    }
}
