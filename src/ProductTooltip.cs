/*
 * Shows details for one product while the pointer hovers it. Open stores the caller's context,
 * offset, product and optional consuming recipe and shop, fills the name, producing building,
 * ingredient list, needed amount, supply level and sorted list of recipes that use the product,
 * and then activates the object. Price and global market figures are read from GlobalMarket each
 * time they are accessed, not stored. While the object is active, Update reads the held state of a
 * button that shows the uses list, and LateUpdate places the tooltip above or below its context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
  /// <summary>
  /// Contains information when we hover over a product as cursor.
  /// You can see fex: 'Crane': Price, Produced at, Needed, Ingredients: etc.
  /// </summary>
  public class ProductTooltip : MonoBehaviour
  {
    private const char INGREDIENTS_SEPARATOR_CHARACTER = ',';
    [GameDataObjectProperty(typeof(InputButton))]
    [SerializeField]
    private InputButton _usedInButton;

    private float _supply;
    private readonly StringBuilder _ingredientsStringBuilder = new StringBuilder();

    public RectTransform context { get; private set; }

    public Vector2 positionOffset { get; private set; }

    public ProductDefinition product { get; private set; }

    public Recipe recipe { get; private set; }

    /// <summary>
    /// The Unity object converts to bool, so this is true only for an assigned recipe that has not
    /// been destroyed; the same holds for hasShop.
    /// </summary>
    public bool hasRecipe => recipe;

    public Shop shop { get; private set; }

    public bool hasShop => shop;

    public string productName { get; private set; }

    public string producedAt { get; private set; }

    public ProductList ingredients { get; private set; }

    public bool hasIngredients => ingredients.Count() > 0;

    public string ingredientsString { get; private set; }


    public string price => Currency.ToString(ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(product, Player.localPlayer), CurrencyFormat.AUTO);

    public int neededAmount { get; private set; }

    /// <summary>
    /// _supply is only set when Open gets a shop, so without one these three flags keep whatever
    /// the previous shop left.
    /// </summary>
    public bool fullyDemanded => Mathf.Approximately(_supply, 0);

    public bool fullySupplied => Mathf.Approximately(_supply, 1);

    public bool partiallySupplied => !fullyDemanded && !fullySupplied;

    public bool fitsAboveContext { get; private set; }
    public bool usedInVisible { get; private set; }

    public bool usedInVisibleAndHasUses => usedInVisible && isUsedInRecipes;

    public bool usedInHiddenAndHasUses => !usedInVisible && isUsedInRecipes;

    private List<string> _usedInRecipies = new List<string>();
    public List<string> usedInRecipes => _usedInRecipies;
    public bool isUsedInRecipes => usedInRecipes.Count > 0;

    public bool includeGlobalMarketInfo { get; private set; }
    public int globalDemand => ManagerBehaviour<GlobalMarket>.instance.GetProductDemand(product, Player.localPlayer);

    public int globalStored => ManagerBehaviour<GlobalMarket>.instance.GetStoredAmount(product);
    public int globalSold => ManagerBehaviour<GlobalMarket>.instance.GetSoldAmount(product, GamePeriod.week);


    /// <summary>
    /// The data is filled before the object is activated, so it is complete by the first frame the
    /// tooltip is shown.
    /// </summary>
    public void Open(RectTransform context, Vector2 positionOffset, ProductDefinition product,
        bool includeGlobalMarketInfo, Recipe recipe = null, Shop shop = null)
    {
      this.context = context;
      this.positionOffset = positionOffset;
      this.product = product;
      this.recipe = recipe;
      this.shop = shop;
      this.includeGlobalMarketInfo = includeGlobalMarketInfo;

      UpdateTooltip();

      gameObject.SetActive(true);
    }

    public void Close()
    {
      gameObject.SetActive(false);
    }

    private void UpdateTooltip()
    {
      // Each early return leaves the remaining properties as the previous product left them.
      if (!product)
      {
        Debug.LogError($"Null product when updating {typeof(ProductTooltip)}.");
        return;
      }

      productName = product.productName;

      var origins = RecipeDatabase.instance.GetOriginsOfProduct(product);
      // Only the first origin and the first recipe are used when a product has several.
      var origin = origins.FirstOrDefault();
      if (!origin)
      {
        Debug.LogError($"Cannot find origin of {product}.");
        return;
      }
      producedAt = origin.buildingName;

      var recipies = RecipeDatabase.instance.GetRecipes(product);
      var recipe = recipies.FirstOrDefault();
      if (!recipe)
      {
        Debug.LogError($"Cannot find recipe for {product}.");
        return;
      }

      // ingredients come from the product's own recipe, while neededAmount is looked up in the
      // consuming recipe passed to Open; if the product is not among that recipe's ingredients,
      // neededAmount keeps its previous value.
      ingredients = recipe.ingredients;
      ingredientsString = BuildIngredientsString();
      if (this.recipe)
      {
        foreach (var ingredient in this.recipe.ingredients)
        {
          if (ingredient.definition != product)
            continue;

          neededAmount = ingredient.amount;
          break;
        }
      }

      if (shop)
      {
        // Supply is measured over the settlement's product consumption interval.
        var period = new GamePeriod(0, 0, shop.settlement.config.growth.consumeProductsInterval);
        _supply = shop.GetSupplyOverPeriod(product, Player.localPlayer, period);
      }

      _usedInRecipies.Clear();
      var usedInRecipiesList = RecipeDatabase.instance.GetRecipesWhereProductIsUsed(product);
      foreach(var productRecipe in usedInRecipiesList)
      {
        _usedInRecipies.Add(productRecipe.Title);
      }
      // Ordinal, case-insensitive sort, so "bread" and "Bread" order the same.
      _usedInRecipies.Sort((x,y) => string.Compare(x,y,System.StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Joins ingredient names with ", ", e.g. Wood, Iron gives "Wood, Iron"; the builder field is
    /// reused across calls.
    /// </summary>
    private string BuildIngredientsString()
    {
      _ingredientsStringBuilder.Clear();

      int ingredientIndex = 0;
      foreach (var ingredient in ingredients)
      {
        if (ingredientIndex > 0)
        {
          _ingredientsStringBuilder.Append(INGREDIENTS_SEPARATOR_CHARACTER);
          _ingredientsStringBuilder.Append(" ");
        }

        _ingredientsStringBuilder.Append(ingredient.definition.productName);
        ingredientIndex++;
      }

      return _ingredientsStringBuilder.ToString();
    }

    private void UpdatePosition()
    {
      var rectTransform = (RectTransform)transform;

      // Screen y of the tooltip's top if placed above the context, e.g. context at 900, offset 20
      // and height 200 give 1120, which is not below a 1080-pixel screen, so the tooltip does not
      // fit above.
      float rectHeight = context.position.y + positionOffset.y + rectTransform.rect.height;
      fitsAboveContext = rectHeight < Screen.height;

      Vector2 offset = positionOffset;
      if (fitsAboveContext)
      {
        rectTransform.pivot = new Vector2(0.5f, 0f);
      }
      else
      {
        // When placed below, the pivot moves to the top edge and the vertical offset is negated so
        // the tooltip hangs beneath the context.
        rectTransform.pivot = new Vector2(0.5f, 1f);
        offset.y = offset.y * -1f;
      }

      transform.position = (Vector2)context.position + offset;
    }

    private void Update()
    {
      // Polled every frame, so the uses list shows only while the button is held.
      usedInVisible = InputManager.GetButton(_usedInButton);
    }

    private void LateUpdate()
    {
      // Runs in LateUpdate so the position follows the context after it has moved this frame.
      if (!context)
        return;

      UpdatePosition();
    }

  }
}
