/*
 * Registers a model for ModulePossibleTilesHighlight whose load step is empty, leaving the
 * component's values as they are.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(ModulePossibleTilesHighlight))]
public class CCCModulePossibleTilesHighlightModel : ContentCreationComponentModel<ModulePossibleTilesHighlight>
{
    protected override void _LoadData(ModulePossibleTilesHighlight component)
    {
    }
}
}
