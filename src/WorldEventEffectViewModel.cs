/*
 * Builds the text for one world event effect and keeps it. The parent view model supplies the
 * format string for the effect type and the all-buildings label. The effect type decides which
 * values fill the format, and product, building and recipe effects write one line per item or tag
 * when the effect covers more than one.
 */
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
    public class WorldEventEffectViewModel
    {
        public WorldEventEffect effect { get; set; }
        public GenericWorldEventViewModel parentViewModel { get; set; }

        private string _description;
        /// <summary>
        /// Computed once and cached; an empty result is not cached, so it is built again on each
        /// read.
        /// </summary>
        public string description
        {
            get
            {
                if (string.IsNullOrEmpty(_description))
                {
                    _description = GetDescription();
                }
                return _description;
            }
        }

        public WorldEventEffectViewModel(WorldEventEffect effect, GenericWorldEventViewModel parentViewModel)
        {
            this.effect = effect;
            this.parentViewModel = parentViewModel;
        }

        /// <summary>
        /// Asks the parent, so all effects of one event share one set of format strings.
        /// </summary>
        private string GetDescriptionFormat(WorldEventEffectType effectType)
        {
            return parentViewModel.GetEffectDescriptionFormat(effectType);
        }

        private string GetDescription()
        {
            var str = new StringBuilder();

            // The format depends only on the effect type; a type the parent has no format for
            // gives an empty format.
            var format = GetDescriptionFormat(effect.data.type);
            var allBuildingsString = parentViewModel.allBuildingsString;

            // Types without a case leave the builder empty, giving an empty description.
            switch (effect.data.type)
            {
                case WorldEventEffectType.ProductPrice:
                case WorldEventEffectType.Demand:
                    GetDescriptionForProductEffect(format, allBuildingsString, str);
                    break;
                case WorldEventEffectType.DispatchCost:
                case WorldEventEffectType.PermitCost:
                case WorldEventEffectType.LoanIntereset:
                case WorldEventEffectType.StateSoldProductsPrice:
                case WorldEventEffectType.StateBoughtProductsPrice:
                    // These formats take only the modifier, e.g. "Dispatch cost {0:+0;-#}%" with
                    // 15 gives "Dispatch cost +15%" and with -10 gives "Dispatch cost -10%".
                    str.AppendFormat(format, effect.modifier);
                    break;
                case WorldEventEffectType.Population:
                    var regionName = string.Empty;
                    // Without a region the name is empty, so the format still receives both
                    // arguments.
                    if (effect.region)
                    {
                        regionName = effect.region.regionName;
                    }
                    str.AppendFormat(format, regionName, effect.modifier);
                    break;
                case WorldEventEffectType.NetworkSpeed:
                    // {0} is the network of the effect's network filter and {1} the modifier.
                    str.AppendFormat(format, effect.data.networkFilter.network, effect.modifier);
                    break;
                case WorldEventEffectType.BuildingEfficiency:
                case WorldEventEffectType.Upkeep:
                case WorldEventEffectType.BuildingCost:
                    GetDescriptionForBuildingEffect(format, allBuildingsString, str);
                    break;
                case WorldEventEffectType.RecipeProduction:
                    GetDescriptionForRecipeProductionEffect(format, str);
                    break;
                case WorldEventEffectType.Fine:
                    // {0} is the whole modified amount and {1} that amount divided by the event
                    // duration and multiplied by 30, e.g. 6000 over a duration of 60 gives 3000;
                    // the duration must be non-zero.
                    var amountAfterFine = Player.localPlayer.worldEvents.GetFineOrGrantMoneyAmountAfterModifier(effect);
                    var monthlyStatus = amountAfterFine / parentViewModel.worldEvent.duration * 30;
                    str.AppendFormat(format, Currency.ToString(amountAfterFine, CurrencyFormat.AUTO), Currency.ToString(monthlyStatus, CurrencyFormat.AUTO));
                    break;
                case WorldEventEffectType.Grant:
                    var amountGrant = Player.localPlayer.worldEvents.GetFineOrGrantMoneyAmountAfterModifier(effect);
                    // A grant shows only the modified amount as currency.
                    str.AppendFormat(format, Currency.ToString(amountGrant, CurrencyFormat.AUTO));
                    break;
            }

            return str.ToString();
        }

        void GetDescriptionForProductEffect(string format, string allBuildingsString, StringBuilder str)
        {
            // Exactly one resolved product uses its name; otherwise each product of the filter and
            // then each tag gets its own line, and the building text is appended after them.
            if (effect.products.Count == 1)
            {
                str.AppendFormat(format, effect.products[0].productName, effect.modifier);
            }
            else
            {
                var productFilter = effect.data.productFilter;

                for (var productIndex = 0; productIndex < productFilter.fromProducts.Length; productIndex++)
                {
                    str.AppendFormat(format, productFilter.fromProducts[productIndex].productName, effect.modifier);
                    // A line break follows every entry but the last, counting tags, so two
                    // products and one tag give three lines.
                    if (productIndex < productFilter.fromProducts.Length - 1 || productFilter.fromTags.Length > 0)
                    {
                        str.AppendLine();
                    }
                }

                for (var tagIndex = 0; tagIndex < productFilter.fromTags.Length; tagIndex++)
                {
                    // Tag names come from the parent's tag name lookup.
                    var tagName = parentViewModel.GetTagName(productFilter.fromTags[tagIndex]);
                    str.AppendFormat(format, tagName, effect.modifier);
                    if (tagIndex < productFilter.fromTags.Length - 1)
                    {
                        str.AppendLine();
                    }
                }

                GetDescriptionForBuildingEffect(format, allBuildingsString, str);
            }
        }

        void GetDescriptionForBuildingEffect(string format, string allBuildingsString, StringBuilder str)
        {
            // One resolved building uses its name, a filter on all buildings uses the shared label
            // once, and otherwise each listed building then each tag gets a line.
            if (effect.buildings.Count == 1)
            {
                str.AppendFormat(format, effect.buildings[0].buildingName, effect.modifier);
            }
            else if (effect.data.buildingFilter.fromAll)
            {
                str.AppendFormat(format, allBuildingsString, effect.modifier);
            }
            else
            {
                var buildingFilter = effect.data.buildingFilter;

                for (var buildingIndex = 0; buildingIndex < buildingFilter.fromBuildings.Length; buildingIndex++)
                {
                    str.AppendFormat(format, buildingFilter.fromBuildings[buildingIndex].buildingName, effect.modifier);
                    if (buildingIndex < buildingFilter.fromBuildings.Length - 1 || buildingFilter.fromTags.Length > 0)
                    {
                        str.AppendLine();
                    }
                }

                for (var tagIndex = 0; tagIndex < buildingFilter.fromTags.Length; tagIndex++)
                {
                    string tagName = parentViewModel.GetTagName(buildingFilter.fromTags[tagIndex]);
                    str.AppendFormat(format, tagName, effect.modifier);
                    if (tagIndex < buildingFilter.fromTags.Length - 1)
                    {
                        str.AppendLine();
                    }
                }
            }
        }

        void GetDescriptionForRecipeProductionEffect(string format, StringBuilder str)
        {
            // One resolved recipe uses its title; otherwise each recipe of the filter gets its own
            // line.
            if (effect.recipes.Count == 1)
            {
                str.AppendFormat(format, effect.recipes[0].Title, effect.modifier);
            }
            else
            {
                var recipeFilter = effect.data.recipeFilter;
                for (var recipeIndex = 0; recipeIndex < recipeFilter.fromRecipes.Length; recipeIndex++)
                {
                    str.AppendFormat(format, recipeFilter.fromRecipes[recipeIndex].Title, effect.modifier);
                    if (recipeIndex < recipeFilter.fromRecipes.Length - 1)
                    {
                        str.AppendLine();
                    }
                }
            }
        }
    }
}
