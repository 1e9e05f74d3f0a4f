/*
 * Serializes objects as JSON objects tagged with a "type" property that holds the runtime type's
 * full name. It reads them back by resolving that name and populating a new instance, so a value
 * declared as a base type can hold a subclass. Arrays are handled one element at a time, and null
 * elements are written and read as JSON null. On reading, each tag is checked against the declared
 * type or element type before any instance is created.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using UnityEngine;
namespace ProjectAutomata {
public class PolymorphicJsonConverter : JsonConverter
{
	public override bool CanWrite => true;
	public override bool CanRead => true;

	public override bool CanConvert(Type objectType)
	{
		// Accepts every type, so which values pass through it depends on where the converter is
		// attached.
		return true;
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		JToken t = null;

		if (value.GetType().IsArray)
		{
			var jsonArray = new JArray();
			foreach (var obj in (IEnumerable)value)
			{
				// Null elements become JSON null, because GetJObject needs an instance to read its
				// runtime type.
				jsonArray.Add(obj == null ? (JToken)JValue.CreateNull() : GetJObject(obj));
			}
			t = jsonArray;
		}
		else
		{
			t = GetJObject(value);
		}

		t.WriteTo(writer);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		object target = null;
		if (objectType.IsArray)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}

			JArray array = JArray.Load(reader);
			Type elementType = objectType.GetElementType();
			// Elements skipped below keep the array's default value, which is null for reference
			// types.
			var deserialized = Array.CreateInstance(elementType, array.Count);
			for (int i = 0; i < array.Count; i++)
			{
				if (array[i].Type == JTokenType.Null)
				{
					continue;
				}

				EnsureAssignableType(array[i], elementType);
				var value = ReadObject(array[i], serializer);
				deserialized.SetValue(value, i);
			}
			target = deserialized;
		}
		else
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}

			var token = JToken.Load(reader);
			EnsureAssignableType(token, objectType);
			target = ReadObject(token, serializer);
		}

		return target;
	}

	private static void EnsureAssignableType(JToken jToken, Type expectedType)
	{
		var typeName = jToken["type"].ToString();
		Type type = ReflectionHelper.GetTypeFast(typeName);
		// A tag that does not resolve to a type passes this check; only a resolved type that is
		// neither the expected type nor a subtype of it is rejected.
		if (type != null && !expectedType.IsAssignableFrom(type))
		{
			throw new JsonSerializationException(string.Format("Type {0} is not assignable to {1}.", typeName, expectedType.FullName));
		}
	}

	private JObject GetJObject(object obj)
	{
		JObject jsonObject = JObject.FromObject(obj);
		jsonObject["type"] = $"{obj.GetType().FullName}";
		return jsonObject;
	}

	private object ReadObject(JToken jToken, JsonSerializer serializer)
	{
		var typeName = jToken["type"].ToString();
		Type type = ReflectionHelper.GetTypeFast(typeName);
		// Needs a parameterless constructor; Populate then fills the new instance from the token's
		// properties.
		object obj = Activator.CreateInstance(type);
		serializer.Populate(jToken.CreateReader(), obj);
		return obj;
	}
}
}
