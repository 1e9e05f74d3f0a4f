/*
 * On start, writes one indented JSON sample into exportPath for each registered content creation
 * model and each component model, showing the shape of its data. Each model is created with its
 * parameterless constructor and then filled by MakePrototypeObject. That method replaces null
 * fields with placeholder values, recursively, so nested objects and arrays appear in the output
 * instead of null.
 */
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata
{
    public class CCDebugSchemeExporter : MonoBehaviour
    {
        public string exportPath;

        public void Start()
        {
            foreach (var info in ContentCreationModelRegistry.GetAllModels())
            {
                var model = System.Activator.CreateInstance(info.modelType);
                MakePrototypeObject(model);
                var json = JsonConvert.SerializeObject(model, Formatting.Indented);
                // The file is named after the entity type the model is registered for, not after
                // the model class.
                var path = System.IO.Path.Combine(exportPath, info.type.FullName + ".json");
                File.WriteAllText(path, json);
            }

            foreach (var info in ContentCreationModelRegistry.GetAllComponentModels())
            {
                var model = System.Activator.CreateInstance(info.modelType);
                MakePrototypeObject(model);
                var json = JsonConvert.SerializeObject(model, Formatting.Indented);
                var path = System.IO.Path.Combine(exportPath, "component_" + info.type.FullName + ".json");
                File.WriteAllText(path, json);
            }
        }

        /// <summary>
        /// Only null fields are touched, so value types and anything the constructor already set
        /// keep their values. Field types outside the three handled cases, such as generic lists,
        /// stay null.
        /// </summary>
        private void MakePrototypeObject(object obj)
        {
            foreach (var field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                object value = field.GetValue(obj);
                if (value == null)
                {
                    try
                    {
                        if (field.FieldType == typeof(string))
                        {
                            field.SetValue(obj, string.Empty);
                        }
                        else if (field.FieldType.IsArray)
                        {
                            // Builds a one-element array whose single element is itself
                            // prototyped, so the JSON shows what one entry looks like.
                            var arr = System.Activator.CreateInstance(field.FieldType, 1);
                            field.SetValue(obj, arr);
                            var type = field.FieldType.GetElementType();
                            object arrElemValue = null;
                            if (type == typeof(string))
                            {
                                arrElemValue = string.Empty;
                            }
                            else
                            {
                                arrElemValue = System.Activator.CreateInstance(type);
                                MakePrototypeObject(arrElemValue);
                            }

                            (arr as System.Array).SetValue(arrElemValue, 0);
                        }
                        else if (string.Equals(field.FieldType.Namespace, "ProjectAutomata") && !typeof(Object).IsAssignableFrom(field.FieldType))
                        {
                            // Only types declared in the ProjectAutomata namespace are built and
                            // prototyped recursively; anything deriving from UnityEngine.Object is
                            // left null.
                            var prototypedValue = System.Activator.CreateInstance(field.FieldType);
                            MakePrototypeObject(prototypedValue);
                            field.SetValue(obj, prototypedValue);
                        }
                    }
                    catch (System.Exception e)
                    {
                        // A field whose type cannot be constructed, for example one without a
                        // parameterless constructor, is logged and left null. The remaining fields
                        // are still processed.
                        Debug.LogError("Could not prototype object field " + field);
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
