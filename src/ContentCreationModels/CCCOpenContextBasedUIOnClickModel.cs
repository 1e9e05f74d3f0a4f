/*
 * Binds OpenContextBasedUIOnClick itself, using only the base model's UI name and onlyOneAtATime
 * flag.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(OpenContextBasedUIOnClick))]
    public class CCCOpenContextBasedUIOnClickModel : CCCOpenContextBasedUIOnClickModelBase<OpenContextBasedUIOnClick>
    {
    }
}
