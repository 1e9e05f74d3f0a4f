/*
 * Quotes a float sale price for a product and actor, and sets up the products that are sold.
 */
namespace ProjectAutomata
{
	public interface IProductSeller
	{
		float GetSalePrice(ProductDefinition product, IActor actor);

		void InitializeSoldProducts();
	}
}
