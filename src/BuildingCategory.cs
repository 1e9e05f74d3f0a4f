/*
 * Data asset for a building category that holds toggle sounds and a permit requirement. When one
 * of these is unset here, its getter asks the parent category. The walk goes up the parentCategory
 * chain recursively and returns null once it reaches a parent that is missing or is not a
 * BuildingCategory.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Category/Building Category")]
	[SavegameGameDataObject(gameDataType="buildingCategories")]
	[System.Serializable]
    public class BuildingCategory : DataCategory
    {
        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent toggleOnAudioEvent;

        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent toggleOffAudioEvent;

        [GameDataObjectProperty(typeof(PermitType))]
        public PermitType requiredPermit;
        public int allowedWithoutPermit;

        public override string ToString()
        {
            return "Building Category " + categoryName;
        }


        public AudioEvent GetToggleOffAudioEvent()
        {
            // Unity's bool conversion of an object reference is false for both null and a
            // destroyed asset, so either case falls through to the parent.
            if(toggleOffAudioEvent)
                return toggleOffAudioEvent;

            BuildingCategory bCategory = parentCategory as BuildingCategory;
            if (bCategory != null)
                return bCategory.GetToggleOffAudioEvent();

            return null;
        }


        public AudioEvent GetToggleOnAudioEvent()
        {
            if (toggleOnAudioEvent)
                return toggleOnAudioEvent;

            BuildingCategory bCategory = parentCategory as BuildingCategory;
            if (bCategory != null)
                return bCategory.GetToggleOnAudioEvent();

            return null;

        }


        public PermitType GetRequiredPermit()
        {
            // Same fallback chain as the audio getters, written with C# null operators: an unset
            // field defers to the parent, and a parent that is not a BuildingCategory yields null.
            return requiredPermit ?? (parentCategory as BuildingCategory)?.GetRequiredPermit();

        }
    }
}
