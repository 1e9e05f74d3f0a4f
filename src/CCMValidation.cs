/*
 * Checks by reflection that a content-creation model class declares a public field for each public
 * instance field of a target type, and appends one ValidationError per missing name to a list the
 * caller owns. Three attributes steer the check. CCMValidationSkip on the model class turns it
 * off. CCMValidationSupressMissingFields on the model or any base class exempts target field
 * names. CCMValidationFieldAlias on a model field lets that field cover target fields with other
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ProjectAutomata
{
	[AttributeUsage(AttributeTargets.Field)]
	public class CCMValidationFieldAlias: Attribute
	{
		/// <summary>
		/// Target field names this model field stands for; ValidateModel registers these instead of
		/// the field's own name.
		/// </summary>
		public string[] targetFields;
		public CCMValidationFieldAlias(string targetField)
		{
			this.targetFields = new string[1];
			this.targetFields[0] = targetField;
		}
		/// <summary>
		/// Lets one model field cover several target fields, each becoming its own key during
		/// validation.
		/// </summary>
		public CCMValidationFieldAlias(string[] targetFields)
		{
			this.targetFields = targetFields;
		}
	}

	/// <summary>
	/// Looked up on the model type passed to ValidateModel; when present, validation returns before
	/// any field is examined.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class CCMValidationSkip: Attribute
	{
		public CCMValidationSkip()
		{
		}
	}

	/// <summary>
	/// Read from the model class and from each of its base classes, and the union of all their
	/// names is exempt from missing-field errors.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class CCMValidationSupressMissingFields: Attribute
	{
		public string[] fields;

		/// <summary>
		/// Handles five or more names; for one to four arguments C# overload resolution prefers the
		/// fixed-arity constructors below, which fill the same array.
		/// </summary>
		public CCMValidationSupressMissingFields(params string[] fields)
		{
			this.fields = fields;
		}

		public CCMValidationSupressMissingFields(string field1)
		{
			this.fields = new string[1];
			this.fields[0] = field1;
		}

		public CCMValidationSupressMissingFields(string field1, string field2)
		{
			this.fields = new string[2];
			this.fields[0] = field1;
			this.fields[1] = field2;
		}

		public CCMValidationSupressMissingFields(string field1, string field2, string field3)
		{
			this.fields = new string[3];
			this.fields[0] = field1;
			this.fields[1] = field2;
			this.fields[2] = field3;
		}

		public CCMValidationSupressMissingFields(string field1, string field2, string field3, string field4)
		{
			this.fields = new string[4];
			this.fields[0] = field1;
			this.fields[1] = field2;
			this.fields[2] = field3;
			this.fields[3] = field4;
		}
	}
	
    public static class CCMValidation
    {
        public struct ValidationError
        {
            public Type modelType;
            public Type targetType;
            public string message;
            
            public ValidationError(Type modelType, Type targetType, string message)
            {
                this.modelType = modelType;
                this.targetType = targetType;
                this.message = message;
            }
        }
        /// <summary>
        /// errors is only appended to, never cleared, so one list can gather results across many
        /// model and target pairs. Two model fields that map to the same target name make
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public static void ValidateModel(Type modelType, Type targetType, List<ValidationError> errors)
        {
            // don't even process a model that's marked to skip it
            if(ReflectionHelper.GetAttribute(modelType, typeof(ProjectAutomata.CCMValidationSkip), false) != null)
            {
                return;
            }

			List<CCMValidationSupressMissingFields> suppressions = new List<CCMValidationSupressMissingFields>();
			Type tmp;
			// Walks the inheritance chain by hand with inherit set to false, so each level's
			// attribute is read exactly once; the walk stops before object.
			for(tmp = modelType; tmp != typeof(object) && tmp != null; tmp = tmp.BaseType){
				suppressions.AddRange(tmp.GetCustomAttributes(typeof(CCMValidationSupressMissingFields), false).Cast<CCMValidationSupressMissingFields>());
			}
			// Example: CCCAirfieldModel contributes originPos and originOrientation, which gives a
			// two-element array; any names repeated across levels collapse in the HashSet below.
			string[] suppressedFields = suppressions.SelectMany(f=>f.fields).ToArray();

            // this hashset contains fields that will not be validated due to a CCMValidationSupressMissingFields in any inherited class
            HashSet<string> supressedFieldsAll=new HashSet<string>(suppressedFields);
            // iterate all model fields to collect target field aliases
            // the dictionary is keyed by target field name and has model fields as values
            Dictionary<string,FieldInfo> modelTargetFields = new Dictionary<string, FieldInfo>();
            // Returns public instance fields, inherited public ones included; private model fields
            // are ignored, so they can never satisfy a target field.
            FieldInfo[] modelFields = modelType.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            foreach(FieldInfo modelField in modelFields)
            {
                // get validation attributes from field
                CCMValidationFieldAlias fieldAlias = modelField.GetCustomAttribute<CCMValidationFieldAlias>();
                // An aliased field registers only its alias names: CCTechTreeModel's displayName,
                // aliased to techTreeName, satisfies a target field techTreeName but not a target
                // field displayName.
                if(fieldAlias != null)
                {
                    foreach(string targetField in fieldAlias.targetFields){
                        modelTargetFields.Add(targetField, modelField);
                    }                    
                }
                else
                {
                    modelTargetFields.Add(modelField.Name, modelField);
                }
            }
            // iterate target fields
            FieldInfo[] targetFields = targetType.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            foreach(FieldInfo targetField in targetFields)
            {
                // Only names are compared; the target field's type appears in the message but is
                // not matched against the model field. Model fields with no target counterpart are
                // not reported.
                bool isSupressedField=supressedFieldsAll.Contains(targetField.Name);
                if(!isSupressedField && !modelTargetFields.ContainsKey(targetField.Name))
                {
                    errors.Add(new ValidationError(modelType, targetType, $"Model is missing field {targetField.Name} of type {targetField.FieldType}"));
                }
            }
        }
    }
}
