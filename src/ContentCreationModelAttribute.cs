using System;

namespace ProjectAutomata
{
    /// <summary>
    /// Links a content model to the entity type it builds. When registerLookup is false, the model
    /// stays out of the entity-to-model lookup.
    /// </summary>
    public class ContentCreationModelAttribute : Attribute
    {
        public Type entityType; //The entity type this attribute is for
        public bool registerLookup = true;
    }
}
