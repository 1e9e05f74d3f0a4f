/*
 * Points a FieldProgressSyncedAnimation at a named child object and copies the start and end
 * positions that its animation moves between.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(FieldProgressSyncedAnimation))]
[CCMValidationSupressMissingFields("positionCurve")]
public class CCCFieldProgressSyncedAnimationModel : ContentCreationComponentModel<FieldProgressSyncedAnimation>
{
    /// <summary>
    /// The alias lets validation match this name to the component's animationTarget field.
    /// </summary>
    [CCMValidationFieldAlias("animationTarget")]
    public string animationTargetTransform;
    public Vector3 positionFrom;
    public Vector3 positionTo;
    protected override void _LoadData(FieldProgressSyncedAnimation component)
    {
        // The name is searched for only under this component's own game object.
        component.animationTarget = Utils.FindChildWithName(component.gameObject, animationTargetTransform);
        component.positionFrom = positionFrom;
        component.positionTo = positionTo;
    }
}
}
