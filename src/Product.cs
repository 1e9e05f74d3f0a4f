/*
 * Pairs a product definition with an amount. Instances are made either through Create, which
 * rejects a null definition, or from a shared pool, which does not. SerializableProduct converts
 * to and from a JSON-friendly form that stores the definition as a savegame prefab identifier.
 * Equality and hashing look only at the definition, so products with different amounts compare
 * equal and fall into one key of a hash set or dictionary.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    /// <summary>
    /// Data container for product and amount.
    /// </summary>
    [Serializable]
    [SavegameSpecialSerialized]
    public class Product
    {
        /// <summary>
        /// Public backing field for definition, marked for both savegame and Unity serialization.
        /// </summary>
        [SavegameSerialized]
        [SerializeField]
        [GameDataObjectProperty(typeof(ProductDefinition))]
        public ProductDefinition _definition;
        [SavegameSerialized]
        [FormerlySerializedAs("Amount")]
        public int amount;

        /// <summary>
        /// Product definition.
        /// </summary>
        public ProductDefinition definition
        {
            get
            {
                return _definition;
            }
            private set
            {
                _definition = value;
            }
        }

        /// <summary>
        /// Goes through the definition's category getter, so a category override set at load time
        /// is returned.
        /// </summary>
        public DataCategory category
        {
            get
            {
                return definition.category;
            }
        }

        /// <summary>
        /// Instantiates a new <see cref="Product"/> with given definition and amount.
        /// </summary>
        /// <param name="definition">Product definition.</param>
        /// <param name="amount">The amount.</param>
        /// <exception cref="NullReferenceException">Given definition can not be null!</exception>
        private Product(ProductDefinition definition, int amount)
        {
            if (definition == null)
            {
                throw new NullReferenceException("Product definition cannot be null!");
            }
            this.definition = definition;
            this.amount = amount;
        }

        public static Product Create(ProductDefinition definition, int amount)
        {
            return new Product(definition, amount);
        }

        /// <summary>
        /// Pooled instances come from the parameterless constructor, so they skip the null check.
        /// </summary>
        private static ObjectPool<Product> _productPool = new ObjectPool<Product>(() => new Product());

        /// <summary>
        /// Unlike Create, accepts a null definition; a reused instance has both fields overwritten,
        /// and it goes back through Return when done.
        /// </summary>
        public static Product GetPooled(ProductDefinition definition, int amount)
        {
            var product = _productPool.Get();

            product.definition = definition;
            product.amount = amount;

            return product;
        }

        public static void Return(Product product)
        {
            _productPool.Return(product);
        }

        /// <summary>
        /// The exact type test excludes subclasses, and amount is ignored, so 5 of a product equals
        /// 2 of the same product.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(Product))
                return false;

            Product other = (Product)obj;
            return this.definition == other.definition;
        }

        /// <summary>
        /// Hashes only the definition to stay consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return definition.GetHashCode();
        }

        /// <summary>
        /// Used by the pool factory; leaves definition null and amount zero.
        /// </summary>
        public Product()
        { }
    }

    // Serializable class to be used with json
    [Serializable]
    public class SerializableProduct
    {
        /// <summary>
        /// Identifies the definition by savegame prefab identifier instead of by object reference,
        /// so the value can round-trip through JSON.
        /// </summary>
        public SavegamePrefabIdentifier definitionIdentifier;
        public int amount;

        public static SerializableProduct FromProduct(Product p)
        {
            SerializableProduct serializableProduct = new SerializableProduct();
            serializableProduct.amount = p.amount;
            serializableProduct.definitionIdentifier = SavegamePrefabIdentifier.Create<ProductDefinition>(p.definition);

            return serializableProduct;
        }

        /// <summary>
        /// Goes through Create, so an identifier that resolves to no prefab ends in a
        /// NullReferenceException.
        /// </summary>
        public Product ToProduct()
        {
            return Product.Create((ProductDefinition)definitionIdentifier.GetPrefab(), amount);
        }
    }
}
