/*
 * Fills a notification specification: its category is resolved by name from game data, its SVG
 * icon is resolved by name, and description, message, click-dismiss flag and priority are copied
 * as is.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(NotificationSpecification))]

    public class CCNotificationSpecificationModel : CCSingleSOModel<NotificationSpecification>
    {

        public string category;

        public string description;

        public bool dismissWhenClicked;

        [CCMValidationFieldAlias("icon")]
        public string svgIcon;

        public string message;

        /// <summary>
        /// Priority is read from JSON by enum member name.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public NotificationPriority priority;

        public override void LoadData()
        {
            obj.category = ContentCreationUtil.ResolveGameDataAsset<NotificationCategorySpecification>(category);
            obj.icon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon);
            obj.description = description;
            obj.dismissWhenClicked = dismissWhenClicked;
            obj.message = message;
            obj.priority = priority;
        }
    }

}
