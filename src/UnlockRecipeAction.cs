/*
 * Base for tree tasks that wait until a recipe is unlocked: a subclass picks the recipe. OnUpdate
 * returns Running and queues research of the unlock containing that recipe until the player's tech
 * tree agent reports it unlocked. It then returns Success.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class UnlockRecipeAction : AiPlayerAction
    {
        protected abstract Recipe GetRecipeToUnlock();

        protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
        {
            Recipe recipe = GetRecipeToUnlock();
            ITechTreeAgent techTreeAgent = state.player.Get<ITechTreeAgent>();
            if (!techTreeAgent.IsRecipeUnlocked(recipe))
            {
                TechTreeUnlock unlock = FindRecipeUnlock(recipe);
                // The queue check keeps repeated ticks from enqueuing the same unlock again.
                if(!techTreeAgent.research.IsEnqueuedForResearch(unlock))
                {
                    techTreeAgent.research.ResearchUnlock(unlock);
                }
                
                return TaskStatus.Running;
            }

            return TaskStatus.Success;
        }

        /// <summary>
        /// Scans every recipe-unlock asset and returns the first one that lists this exact recipe
        /// object, or null if none does.
        /// </summary>
        private TechTreeUnlock FindRecipeUnlock(Recipe recipe)
        {
            foreach (UnityEngine.Object asset in GameData.instance.GetAssetsRO(typeof(TechTreeRecipeUnlock)))
            {
                TechTreeRecipeUnlock unlock = (TechTreeRecipeUnlock)asset;
                foreach (Recipe unlockRecipe in unlock.recipes)
                {
                    if (object.ReferenceEquals(unlockRecipe, recipe))
                    {
                        return unlock;
                    }
                }
            }

            return null;
        }
    }
}
