/*
 * Registers plain data categories, using the shared category loader unchanged.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(DataCategory))]
    public class CCDataCategoryModel : CCDataCategoryModelBase<DataCategory>
    {

    }

}
