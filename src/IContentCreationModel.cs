/*
 * Content model contract: validate, load its data and JSON components, and construct Unity objects
 * into a list the caller supplies.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ProjectAutomata
{
    public interface IContentCreationModel
    {
        void Validate();
        void Construct(List<UnityEngine.Object> constructedObjects);
        void LoadData();
        void LoadComponents(JArray components);
    }
}
