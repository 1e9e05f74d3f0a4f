/*
 * Holds the cost and output figures that product price formulas read, and copies them into the
 * shared argument dictionary.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Arguments passed to formulas which calculate <see cref="ProductDefinition"/> prices.
    /// </summary>
    public struct ProductPriceFormulaArguments : IFormulaArgumentsProvider
    {
        public float upkeep;

        public float ingredientsValue;

        public int productOutput;

        public int recipeOutput;

        public float recipeDays;

        public ProductPriceFormulaArguments(float upkeep, float ingredientsValue, int productOutput, int recipeOutput, float recipeDays)
        {
            this.upkeep = upkeep;
            this.ingredientsValue = ingredientsValue;
            this.productOutput = productOutput;
            this.recipeOutput = recipeOutput;
            this.recipeDays = recipeDays;
        }

        /// <summary>
        /// The float and int fields are widened to double here, so the formula sees exact copies of
        /// the integer counts. Keys match the field names exactly, and an existing entry under the
        /// same key is overwritten.
        /// </summary>
        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["upkeep"] = upkeep;
            arguments["ingredientsValue"] = ingredientsValue;
            arguments["productOutput"] = productOutput;
            arguments["recipeOutput"] = recipeOutput;
            arguments["recipeDays"] = recipeDays;
        }
    }
}
