/*
 * Copies the highlight width and value onto a HighlightedObject; the JSON can omit them, and 6 and
 * 50 are then used.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(HighlightedObject))]
public class CCCHighligthedObject : ContentCreationComponentModel<HighlightedObject>
{
    public int highlightWidth = 6;
    public int highlightValue = 50;
    protected override void _LoadData(HighlightedObject component)
    {
        component.highlightWidth = highlightWidth;
        component.highlightValue = highlightValue;
    }
}
}
