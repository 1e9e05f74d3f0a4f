/*
 * Holds the text shown for each game option, one OptionUIConfig per option, all filled in through
 * the Unity Inspector on a component in a scene or prefab. Each entry holds a display name, a
 * multi-line description and labels for the option's values. The class carries data only; nothing
 * here reads or changes it.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class GameOptionsUIConfig : MonoBehaviour
    {
        /// <summary>
        /// Each field is a separate serialized slot, so a new option needs its own field here
        /// before text can be assigned to it in the Inspector.
        /// </summary>
        public OptionUIConfig onOffOption;
        /// <summary>
        /// Space only inserts a gap in the Inspector between onOffOption and the fields after it;
        /// it has no effect on the stored data.
        /// </summary>
        [Space] public OptionUIConfig aaOption;
        public OptionUIConfig alertsAudioOption;
        public OptionUIConfig analyticsOption;
        public OptionUIConfig ambientVolumeOption;
        public OptionUIConfig anisoOption;
        public OptionUIConfig aoOption;
        public OptionUIConfig autoSendToWarehouse;
        public OptionUIConfig autosaveIntervalOption;
        public OptionUIConfig autosaveSlotsOption;
        public OptionUIConfig autoWhOption;
        public OptionUIConfig bloomOption;
        public OptionUIConfig cameraParticlesOption;
        public OptionUIConfig cloudsOption;
        public OptionUIConfig fogOption;
        public OptionUIConfig colorGradingOption;
        public OptionUIConfig currencyFormat;
        public OptionUIConfig demolishConfirmation;
        public OptionUIConfig dofOption;
        public OptionUIConfig edgeScrollingSpeedOption;
        public OptionUIConfig edgeScrollOption;
        public OptionUIConfig effectsVolumeOption;
        public OptionUIConfig expensePopupsOption;
        public OptionUIConfig flybyMovementSpeedOption;
        public OptionUIConfig flybySensitivityOption;
        public OptionUIConfig fullscreenOption;
        public OptionUIConfig helpTypeOption;
        public OptionUIConfig incomePopupsOption;
        public OptionUIConfig invertedMousePanningOption;
        public OptionUIConfig languageOption;
        public OptionUIConfig logisticRequestsEnabled;
        public OptionUIConfig masterVolumeOption;
        public OptionUIConfig missingInputAlertsOption;
        public OptionUIConfig mouseBuildingRotationOption;
        public OptionUIConfig musicVolumeOption;
        /// <summary>
        /// Values saved under the field name nonFocusedAudio still load into this field; removing
        /// the attribute would leave assets saved under that name without their text here.
        /// </summary>
        [FormerlySerializedAs("nonFocusedAudio")]
        public OptionUIConfig nonFocusedAudioOption;
        public OptionUIConfig resolutionOption;
        public OptionUIConfig shadowDistanceOption;
        public OptionUIConfig shadowFilteringOption;
        public OptionUIConfig shadowQualityOption;
        public OptionUIConfig sharpenOption;
        public OptionUIConfig skipIntroOption;
        public OptionUIConfig slowGameOnAuctions;
        public OptionUIConfig storageFullAlertsOption;
        public OptionUIConfig themeOption;
        public OptionUIConfig transportPriorityOption;
        public OptionUIConfig uiScaleOption;
        public OptionUIConfig uiVolumeOption;
        public OptionUIConfig vignetteOption;
        public OptionUIConfig vsyncOption;
        public OptionUIConfig zoomSpeedOption;
        public OptionUIConfig autoWaitTillFullOption;

        /// <summary>
        /// Serializable lets Unity store and edit this nested class inside each field above;
        /// without it none of those fields would be saved.
        /// </summary>
        [Serializable]
        public class OptionUIConfig
        {
            /// <summary>
            /// TextArea gives the description a multi-line edit box in the Inspector.
            /// </summary>
            [TextArea] public string description;
            public string name;
            public string[] values;
        }
    }
}
