/*
 * Keeps DisplayedRecipes filled with every Recipe asset in GameData, rebuilt on enable and on a
 * category pick, and passes a picked recipe to OnRecipeSelected when anything has subscribed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    public class UIRecipeHelper : MonoBehaviour
    {
        public List<DataCategory> Categories = new List<DataCategory>();
        public List<Recipe> DisplayedRecipes = new List<Recipe>();
        public Action<Recipe> OnRecipeSelected;

        private void OnEnable()
        {
            AddAll();
        }

        public void SelectedCategory(DataCategory category)
        {
            AddAll();
        }

        public void SelectedRecipe(Recipe recipe)
        {
            if (OnRecipeSelected != null)
            {
                OnRecipeSelected(recipe);
            }
        }
        
        private void AddAll()
        {
            // Cleared first so repeated rebuilds do not duplicate entries.
            DisplayedRecipes.Clear();
            foreach (var asset in GameData.instance.GetAssetsRO(typeof(Recipe)))
            {
                DisplayedRecipes.Add(asset as Recipe);
            }
        }
    }
}
