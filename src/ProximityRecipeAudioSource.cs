/*
 * Sets a proximity source's audio event to the one listed for its RecipeUser's current recipe,
 * both on wake and on each recipe change, then asks ProximityBasedAudioSystem to restart a playing
 * sound.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {

	public class ProximityRecipeAudioSource : ProximityBasedAudioSource {
		[Serializable]
		public class RecipeSound {
			[GameDataObjectProperty(typeof(Recipe))]
			public Recipe recipe;

			[GameDataObjectProperty(typeof(AudioEvent))]
			public AudioEvent sound;
		}
		
		public RecipeSound[] sounds;
		private RecipeUser _user;

		protected override void Awake() {
			base.Awake();
			_user = GetComponent<RecipeUser>();
			_user.onRecipeChanged.AddListener(RecipeChanged);
			UpdateRecipeSound(_user.currentRecipe);
		}

		private void RecipeChanged(RecipeUser user, Recipe oldRecipe, Recipe newRecipe) {
			UpdateRecipeSound(newRecipe);
		}
		
		private void UpdateRecipeSound(Recipe newRecipe) {
			// With no matching entry, the previous audio event is kept.
			var sound = Array.Find(sounds, s => s.recipe == newRecipe);
			if (sound != null) {
				audioEvent = sound.sound;
			}

			ProximityBasedAudioSystem.instance.UpdateSound(this);
		}
	}
}
