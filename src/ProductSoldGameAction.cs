/*
 * Records a sale: which shop sold how many units of which product, and the actor involved. The
 * amount defaults to 1 when the constructor is not given one.
 */
namespace ProjectAutomata
{
    public class ProductSoldGameAction
    {
        public ProductSoldGameAction()
        {
        }
        
        public ProductSoldGameAction(Shop shop, ProductDefinition product, IActor actor, int amount = 1)
        {
            this.shop = shop;
            this.product = product;
            this.amount = amount;
            this.actor = actor;
        }
        
        public IActor actor { get; set; }
        public Shop shop { get; set; }
        public ProductDefinition product { get; set; }
        public int amount { get; set; }
    }
}
