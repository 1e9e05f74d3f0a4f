/*
 * A root binding whose source is either an assigned Unity object or a public static field or
 * property of a chosen type. isBindingToStaticFieldProperty selects between these two modes.
 * Inside static mode, isStaticDirectBinding binds to the type itself instead of one member: it
 * lists the type's static members as targets but produces no target object. targetType,
 * dataBindingName, targetObject and GetTargetFieldProperties all branch on the same two flags, so
 * any change to one branch must be matched in the others.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UI.DataBindings;
using UnityEngine;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Roots/Static Root")]
    public class DataBindingStaticRoot : DataBinding
    {
        public UnityEngine.Object boundObject;

        public SerializableType staticType;

        public SerializableFieldPropertyInfo staticFieldProperty;

        public bool isStaticDirectBinding;
        public bool isBindingToStaticFieldProperty;

        public string bindingName;

        /// <summary>
        /// In object mode this reads boundObject.GetType(), so boundObject must be assigned before
        /// the type is queried.
        /// </summary>
        public override SerializableType targetType
        {
            get
            {
                if (isBindingToStaticFieldProperty)
                {
                    if (isStaticDirectBinding)
                        return staticType; 

                    // Static-member mode takes its type from the member's declared type, not from
                    // the type that declares it.
                    return ReflectionSerializableCache<System.Type, SerializableType>.Get(
                        staticFieldProperty.fieldPropertyType);
                }

                return ReflectionSerializableCache<System.Type, SerializableType>.Get(boundObject.GetType());
            }
        }

        public override string dataBindingName
        {
            get
            {
                if (isBindingToStaticFieldProperty)
                {
                    // An incomplete setup yields an empty name instead of throwing: no type, or no
                    // member when not in direct mode.
                    if (staticType == null || staticType.IsNull() ||
                        (!isStaticDirectBinding && (staticFieldProperty == null || staticFieldProperty.IsNull())))
                        return string.Empty;

                    // Names follow the pattern "type ( target type)", "type.member ( target type)"
                    // or "object ( target type)". Each is followed by " - " and bindingName when a
                    // bindingName is set.
                    if (isStaticDirectBinding)
                        return staticType.typeName + " ( " + targetType.typeName + ")" +
                               (!string.IsNullOrEmpty(bindingName) ? " - " + bindingName : string.Empty);

                    return staticType.typeName + "." + staticFieldProperty.fieldPropertyName + " ( " +
                           targetType.typeName + ")" +
                           (!string.IsNullOrEmpty(bindingName) ? " - " + bindingName : string.Empty);
                }
                else
                {
                    if (boundObject == null)
                        return string.Empty;

                    return boundObject.name + " ( " + targetType.typeName + ")" +
                           (!string.IsNullOrEmpty(bindingName) ? " - " + bindingName : string.Empty);
                }
            }
        }

        protected override object targetObject
        {
            get
            {
                if (isBindingToStaticFieldProperty)
                {
                    // Direct mode has no instance to return.
                    if (isStaticDirectBinding)
                        return null;

                    // Passes no instance, because the member is static.
                    return staticFieldProperty.ExtractValue(null);
                }
                else
                {
                    return boundObject;
                }
            }
        }

        public override IEnumerable<SerializableFieldPropertyInfo> GetTargetFieldProperties()
        {
            if (isBindingToStaticFieldProperty)
            {
                // With no type chosen there are no members to offer.
                if (staticType == null || staticType.IsNull())
                    return new SerializableFieldPropertyInfo[0];

                const BindingFlags flags = BindingFlags.Public | BindingFlags.Static |
                                           BindingFlags.GetField | BindingFlags.GetProperty;

                // Combines public static fields and properties. Union drops entries that compare
                // equal. The query is lazy, so it runs again each time it is enumerated.
                return
                    staticType.type.GetFields(flags)
                        .Select(SerializableFieldPropertyInfo.Get)
                        .Union(staticType.type.GetProperties(flags).Select(SerializableFieldPropertyInfo.Get));
            }
            else
            {
                return base.GetTargetFieldProperties();
            }
        }
    }
}
