/*
 * Copies a notification category's display name into the categoryName field of its asset; no other
 * data is set.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(NotificationCategorySpecification))]

    public class CCNotificationCategorySpecificationModel : CCSingleSOModel<NotificationCategorySpecification>
    {

        [CCMValidationFieldAlias("categoryName")]
        public string displayName;


        public override void LoadData()
        {
            obj.categoryName = displayName;
        }
    }

}
