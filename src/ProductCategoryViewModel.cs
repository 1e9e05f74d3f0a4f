using SVGImporter;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class ProductCategoryViewModel : SideBarCategoryViewModel
    {
        public DataCategory category { get; set; }

        public override string elementName  => category.categoryName;

        public override int subElementsCount => _subElementsName;

        public override SVGAsset svgIcon => category.svgIcon;

        private List<ProductDefinition> m_Products = new List<ProductDefinition>();

        private int _subElementsName;

        public List<ProductDefinition> products => m_Products;

        public ProductCategoryViewModel(DataCategory category)
        {
            this.category = category;
        }

        public override void Update()
        {
            // Example: products A with 2 requests, B with 0 and C with 1 give products [A, C] and
            // a count of 3.
            products.Clear();
            _subElementsName = 0;
            foreach (ProductDefinition current in GameData.instance.GetAssetsRO(category))
            {
                List<LogisticRequest> requests = Player.localPlayer.logisticNetwork.GetRequests(current, null);
                _subElementsName += requests.Count;
                if (requests.Count > 0)
                {
                    products.Add(current);
                }
                // The request list comes from a pool and goes back after its count is read, so it
                // must not be kept.
                ListPool<LogisticRequest>.Return(requests);
            }
        }
    }

}
