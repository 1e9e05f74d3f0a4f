/*
 * Provides reflection helpers and serializable reflection handles. Numbers are read and written
 * through double, converted to the member's own type on write. Types, fields, properties and
 * method lists are looked up once and kept in static dictionaries that are filled on first lookup
 * and never emptied. In the UI namespace, serializable wrappers store assembly-qualified names
 * instead of reflection objects and resolve them lazily through those caches. Field and property
 * values are read through compiled expression delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using ProjectAutomata;
using UnityEngine;
using UI;

namespace ProjectAutomata {
public static class ReflectionHelper {
  /// <summary>
  /// Keyed by the type actually queried, which is the base type when GetMethodInfos is asked for
  /// it.
  /// </summary>
  private static Dictionary<Type, MethodInfo[]> methodInfosCache = new Dictionary<Type, MethodInfo[]>();

  /// <summary>
  /// A null member value reads as 0 through ReadNumeric(object).
  /// </summary>
  public static double ReadNumeric(FieldInfo fieldInfo, object obj) {
    return ReadNumeric(fieldInfo.GetValue(obj));
  }

  public static double ReadNumeric(PropertyInfo propertyInfo, object obj) {
    return ReadNumeric(propertyInfo.GetValue(obj, null));
  }

  /// <summary>
  /// The double is first converted to the field's own type, since SetValue on a reflected field
  /// needs a value of that type.
  /// </summary>
  public static void WriteNumeric(FieldInfo fieldInfo, double value, object obj) {
    fieldInfo.SetValue(obj, CastNumeric(fieldInfo.FieldType, value));
  }

  public static void WriteNumeric(PropertyInfo propertyInfo, double value, object obj) {
    propertyInfo.SetValue(obj, CastNumeric(propertyInfo.PropertyType, value), null);
  }

  /// <summary>
  /// Convert.ToX rounds a double to the nearest integer, with ties going to the even one, and
  /// throws OverflowException when the value is out of range. For example, 2.5 becomes 2 and 3.5
  /// becomes 4 for Int32, and 300.0 throws for Byte.
  /// </summary>
  public static object CastNumeric(Type type, double value) {
    switch (Type.GetTypeCode(type)) {
      case TypeCode.Byte:
        return Convert.ToByte(value);
      case TypeCode.SByte:
        return Convert.ToSByte(value);
      case TypeCode.UInt16:
        return Convert.ToUInt16(value);
      case TypeCode.UInt32:
        return Convert.ToUInt32(value);
      case TypeCode.UInt64:
        return Convert.ToUInt64(value);
      case TypeCode.Int16:
        return Convert.ToInt16(value);
      case TypeCode.Int32:
        return Convert.ToInt32(value);
      case TypeCode.Int64:
        return Convert.ToInt64(value);
      case TypeCode.Decimal:
        return Convert.ToDecimal(value);
      case TypeCode.Double:
        return value;
      case TypeCode.Single:
        return Convert.ToSingle(value);
      default:
      {
        // Other types need a public static Parse(string). The number is formatted with ToString
        // and parsed back, and the first argument to Invoke is ignored for a static method.
        var parseFunc = type.GetMethod("Parse", new[] { typeof(string) });
        return parseFunc.Invoke(value, new object[] { value.ToString() });
      }
    }
  }

  /// <summary>
  /// Handles any IConvertible value, such as a boxed int or the string "1.5". Null gives 0 rather
  /// than throwing.
  /// </summary>
  public static double ReadNumeric(object obj) {
    if (obj == null) return 0d;
    return Convert.ToDouble(obj);
  }

  /// <summary>
  /// Covers the same type codes that CastNumeric converts explicitly. Type.GetTypeCode returns an
  /// enum's underlying code, so enum types also count as numeric, while Char and Boolean do not.
  /// </summary>
  public static bool IsNumericType(this Type t) {
    switch (Type.GetTypeCode(t)) {
      case TypeCode.Byte:
      case TypeCode.SByte:
      case TypeCode.UInt16:
      case TypeCode.UInt32:
      case TypeCode.UInt64:
      case TypeCode.Int16:
      case TypeCode.Int32:
      case TypeCode.Int64:
      case TypeCode.Decimal:
      case TypeCode.Double:
      case TypeCode.Single:
        return true;
      default:
        return false;
    }
  }

  /// <summary>
  /// Substitutes the base type at most one level up, and only when one exists. The cached array
  /// itself is returned, so every caller shares the same instance.
  /// </summary>
  public static MethodInfo[] GetMethodInfos(Type t, bool useBaseType) {
    if (t == null) return null;
    MethodInfo[] methodInfos = null;
    if (useBaseType && t.BaseType != null) {
      t = t.BaseType;
    }

    if (methodInfosCache.TryGetValue(t, out methodInfos)) {
      return methodInfos;
    }

    methodInfos = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
    methodInfosCache.Add(t, methodInfos);
    return methodInfos;
  }

  /// <summary>
  /// Without FlattenHierarchy, GetMethods leaves out static methods declared on base types, so the
  /// recursion gathers each level up to object. The result is rebuilt on every call.
  /// </summary>
  public static MethodInfo[] GetStaticMethodsRecursively(Type t) {
    var methodInfos = t.GetMethods(BindingFlags.Static | BindingFlags.Public);
    if (t.BaseType != null) return methodInfos.Concat(GetStaticMethodsRecursively(t.BaseType)).ToArray();
    return methodInfos.ToArray();
  }

  public static bool HasAttribute(this Type type, Type attributeType, bool inherit) {
    var attributes = type.GetCustomAttributes(attributeType, inherit);
    return attributes != null && attributes.Length > 0;
  }

  /// <summary>
  /// Returns the first matching attribute as object, or null when there is none.
  /// </summary>
  public static object GetAttribute(this Type type, Type attributeType, bool inherit) {
    var attributes = type.GetCustomAttributes(attributeType, inherit);
    if (attributes != null && attributes.Length > 0) {
      return attributes[0];
    }

    return null;
  }

  public static bool HasAttribute(this FieldInfo field, Type attributeType, bool inherit) {
    var attributes = field.GetCustomAttributes(attributeType, inherit);
    return attributes != null && attributes.Length > 0;
  }

  public static bool HasAttribute(this MethodInfo methodInfo, Type attributeType, bool inherit) {
    var attributes = methodInfo.GetCustomAttributes(attributeType, inherit);
    return attributes != null && attributes.Length > 0;
  }

  #region Fast info getters

  /// <summary>
  /// Lookups here find instance and static members, public or not; FlattenHierarchy adds the
  /// static members of base types.
  /// </summary>
  const BindingFlags DEEP_FLAGS =
    BindingFlags.Public
    | BindingFlags.NonPublic
    | BindingFlags.Instance
    | BindingFlags.Static
    | BindingFlags.FlattenHierarchy;

  /// <summary>
  /// A failed lookup is stored as null, so a name that does not resolve is not looked up again.
  /// Type.GetType needs an assembly-qualified name for types outside the calling assembly and
  /// mscorlib, which is what the serializable wrappers store.
  /// </summary>
  static Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

  public static Type GetTypeFast(string typeName) {
    Type type = null;

    if (!typeCache.TryGetValue(typeName, out type)) {
      type = Type.GetType(typeName);
      typeCache.Add(typeName, type);
    }

    return type;
  }

  /// <summary>
  /// Creates and stores the inner member dictionary for a type name on first use, so both the field
  /// and property lookups can add to it directly.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  static Dictionary<string, T> GetMembers<T>(string typeName, Dictionary<string, Dictionary<string, T>> cache) {
    Dictionary<string, T> members = null;

    if (!cache.TryGetValue(typeName, out members)) {
      members = new Dictionary<string, T>();
      cache.Add(typeName, members);
    }

    return members;
  }

  static Dictionary<string, Dictionary<string, FieldInfo>> fieldInfoCache = new Dictionary<string, Dictionary<string, FieldInfo>>();

  /// <summary>
  /// Keyed by FullName, while the string overload below uses whatever name it is given. The same
  /// field can therefore be cached under two keys, and a null result is cached like a found one.
  /// </summary>
  public static FieldInfo GetFieldInfoFast(Type type, string fieldName) {
    Dictionary<string, FieldInfo> fields = GetMembers(type.FullName, fieldInfoCache);
    FieldInfo field = null;

    if (!fields.TryGetValue(fieldName, out field)) {
      // FlattenHierarchy brings in inherited static fields only; private fields declared on base
      // types are still not found.
      field = type.GetField(fieldName, DEEP_FLAGS);
      fields.Add(fieldName, field);
    }

    return field;
  }

  public static FieldInfo GetFieldInfoFast(string typeName, string fieldName) {
    Dictionary<string, FieldInfo> fields = GetMembers(typeName, fieldInfoCache);
    FieldInfo field = null;

    if (!fields.TryGetValue(fieldName, out field)) {
      // If the type name does not resolve, null is cached for this field name.
      field = GetTypeFast(typeName)?.GetField(fieldName, DEEP_FLAGS);
      fields.Add(fieldName, field);
    }

    return field;
  }

  static Dictionary<string, Dictionary<string, PropertyInfo>> propertyInfoCache = new Dictionary<string, Dictionary<string, PropertyInfo>>();

  public static PropertyInfo GetPropertyInfoFast(string typeName, string propertyName) {
    Dictionary<string, PropertyInfo> properties = GetMembers(typeName, propertyInfoCache);
    PropertyInfo property = null;

    if (!properties.TryGetValue(propertyName, out property)) {
      // Resolved the same way as fields, including caching a null result.
      property = GetTypeFast(typeName)?.GetProperty(propertyName, DEEP_FLAGS);
      properties.Add(propertyName, property);
    }

    return property;
  }

  #endregion
}
}


namespace UI {
  /// <summary>
  /// A self-referencing generic base for caches. Each closed pair of TType and TCache gets its own
  /// static dictionary, and Get returns one shared TCache per key. That instance is built with the
  /// parameterless constructor and filled by Init before it is stored.
  /// </summary>
  public abstract class ReflectionSerializableCache<TType, TCache> 
  where TCache : ReflectionSerializableCache<TType, TCache>, new() 
  {
    public static TCache Get(TType t) {
      TCache cache = null;

      if (!ReflectionSerializableCache<TType, TCache>.cache.TryGetValue(t, out cache)) {
        cache = new TCache();
        cache.Init(t);
        ReflectionSerializableCache<TType, TCache>.cache.Add(t, cache);
      }

      return cache;
    }

    protected abstract void Init(TType t);

    private static Dictionary<TType, TCache> cache = new Dictionary<TType, TCache>();
  }

  /// <summary>
  /// A serializable reference to one field or property, held as the declaring type's
  /// assembly-qualified name, the member name and a kind flag. The reflection objects are not
  /// serialized and are resolved again on demand. The static Get methods return one shared instance
  /// per FieldInfo or PropertyInfo.
  /// </summary>
  [System.Serializable]
  public class SerializableFieldPropertyInfo {

    static Dictionary<FieldInfo, SerializableFieldPropertyInfo> fieldCache;
    static Dictionary<PropertyInfo, SerializableFieldPropertyInfo> propertyCache;

    public string fieldPropertyName;
    public bool isField;
    public string fqDeclaringTypeName;

    [System.NonSerialized] FieldInfo _fieldInfo;
    [System.NonSerialized] PropertyInfo _propertyInfo;
    ValueReader _reader;

    SerializableFieldPropertyInfo(FieldInfo fieldInfo) {
      isField = true;
      // DeclaringType is stored, so an inherited member resolves later on the type that declares
      // it, not on the type it was found through.
      fqDeclaringTypeName = fieldInfo.DeclaringType.AssemblyQualifiedName;
      fieldPropertyName = fieldInfo.Name;
    }

    SerializableFieldPropertyInfo(PropertyInfo propertyInfo) {
      isField = false;
      fqDeclaringTypeName = propertyInfo.DeclaringType.AssemblyQualifiedName;
      fieldPropertyName = propertyInfo.Name;
    }

    /// <summary>
    /// Both dictionaries are created together, so checking fieldCache alone is enough.
    /// </summary>
    static void Initialize() {
      if (fieldCache == null) {
        fieldCache = new Dictionary<FieldInfo, SerializableFieldPropertyInfo>();
        propertyCache = new Dictionary<PropertyInfo, SerializableFieldPropertyInfo>();
      }
    }

    public static SerializableFieldPropertyInfo Get(FieldInfo t) {
      if (t == null) return null;
      Initialize();

      SerializableFieldPropertyInfo ser = null;

      if (!fieldCache.TryGetValue(t, out ser)) {
        ser = new SerializableFieldPropertyInfo(t);
        fieldCache.Add(t, ser);
      }

      return ser;
    }

    public static SerializableFieldPropertyInfo Get(PropertyInfo t) {
      if (t == null) return null;
      Initialize();

      SerializableFieldPropertyInfo ser = null;

      if (!propertyCache.TryGetValue(t, out ser)) {
        ser = new SerializableFieldPropertyInfo(t);
        propertyCache.Add(t, ser);
      }

      return ser;
    }

    /// <summary>
    /// Goes through the resolved reflection object rather than the stored type name.
    /// </summary>
    public SerializableType declaringType {
      get {
        if (isField) {
          return SerializableType.Get(fieldInfo.DeclaringType);
        } else {
          return SerializableType.Get(propertyInfo.DeclaringType);
        }
      }
    }

    public Type fieldPropertyType {
      get {
        // && binds tighter than ||, so this reads as a field that did not resolve, or a property
        // that did not resolve.
        if (isField && this.fieldInfo == null || !isField && this.propertyInfo == null) {
          Debug.LogErrorFormat("Null {0} '{1}' on type {2}",
            isField ? typeof(FieldInfo) : typeof(PropertyInfo),
            fieldPropertyName,
            fqDeclaringTypeName);
          return null;
        }
        return isField ? this.fieldInfo.FieldType : this.propertyInfo.PropertyType;
      }
    }

    /// <summary>
    /// Resolved lazily from the stored names. If resolution fails it stays null, and each later
    /// access repeats the cached lookup.
    /// </summary>
    FieldInfo fieldInfo {
      get {
        if (_fieldInfo == null
        && !string.IsNullOrEmpty(fqDeclaringTypeName)
        && !string.IsNullOrEmpty(fieldPropertyName)) {
          _fieldInfo = ReflectionHelper.GetFieldInfoFast(this.fqDeclaringTypeName, this.fieldPropertyName);
        }
        return _fieldInfo;
      }
    }

    PropertyInfo propertyInfo {
      get {
        if (_propertyInfo == null
        && !string.IsNullOrEmpty(fqDeclaringTypeName)
        && !string.IsNullOrEmpty(fieldPropertyName)) {
          _propertyInfo = ReflectionHelper.GetPropertyInfoFast(fqDeclaringTypeName, fieldPropertyName);
        }
        return _propertyInfo;
      }
    }

    /// <summary>
    /// The reader is built once and reused. When the member cannot be resolved the result is null,
    /// and creation is attempted again on the next call.
    /// </summary>
    public object ExtractValue(object target) {
      if (_reader == null) {
        _reader = isField
          ? SerializableFieldPropertyInfo.ValueReader.Create(fieldInfo)
          : SerializableFieldPropertyInfo.ValueReader.Create(propertyInfo);
      }
      return _reader != null
        ? _reader.ReadValue(target)
        : null;
    }

    /// <summary>
    /// Writes through plain reflection rather than a compiled delegate.
    /// </summary>
    public void SetValue(object target, object value) {
      if (isField) {
        fieldInfo.SetValue(target, value);
      } else {
        propertyInfo.SetValue(target, value, null);
      }
    }

    void InitializeReflection() {}

    /// <summary>
    /// Two instances are equal when the kind, declaring type name and member name all match,
    /// regardless of any resolved reflection objects.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj == null) return false;
      if (obj.GetType() != GetType()) return false;
      if (ReferenceEquals(this, obj)) return true;
      var other = ((SerializableFieldPropertyInfo)obj);
      return isField == other.isField
        && string.Equals(fqDeclaringTypeName, other.fqDeclaringTypeName)
        && string.Equals(fieldPropertyName, other.fieldPropertyName);
    }

    public override string ToString() {
      return fieldPropertyName + " : " + fieldPropertyType.Name;
    }

    /// <summary>
    /// True for an instance with no stored names, such as a default-constructed or unfilled one.
    /// </summary>
    public bool IsNull() {
      return string.IsNullOrEmpty(fieldPropertyName)
        || string.IsNullOrEmpty(fqDeclaringTypeName);
    }

    /// <summary>
    /// Create closes ValueReader&lt;,&gt; over the member's declaring type and value type.
    /// Activator then picks the constructor that matches the FieldInfo or PropertyInfo argument.
    /// For example, an int field on Foo gives ValueReader&lt;Foo,int&gt;.
    /// </summary>
    private abstract class ValueReader {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public abstract object ReadValue(object obj);

      public static ValueReader Create(PropertyInfo property) {
        if (property == null) return null;
        var valueReaderCoreimplementationType = typeof(ValueReader<,>).MakeGenericType(property.DeclaringType, property.PropertyType);
        return (ValueReader)Activator.CreateInstance(valueReaderCoreimplementationType, property);
      }

      public static ValueReader Create(FieldInfo field) {
        if (field == null) return null;
        var valueReaderCoreimplementationType = typeof(ValueReader<,>).MakeGenericType(field.DeclaringType, field.FieldType);
        return (ValueReader)Activator.CreateInstance(valueReaderCoreimplementationType, field);
      }
    }

    private class ValueReader<TInstance, TValue> : ValueReader {
      Type _targetType;
      Func<TInstance, TValue> _reader;

      public ValueReader(FieldInfo field) {
        this.field = field;
      }

      public ValueReader(PropertyInfo property) {
        this.property = property;
      }

      public FieldInfo field { get; }
      public PropertyInfo property { get; }

      public bool isFieldReader { get { return this.field != null; } }
      public bool isPropertyReader { get { return property != null; } }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public override object ReadValue(object obj) {
        // The object is cast to the declaring type, so a target of another type throws
        // InvalidCastException.
        return ReadValue((TInstance)obj);
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public TValue ReadValue(TInstance obj) {
        // The delegate is compiled on the first read and reused for every later one.
        if (_reader == null) {
          InitializeReflection();
        }
        return _reader(obj);
      }

      void InitializeReflection() {
        if (isFieldReader) {
          InitializeFieldReflection();
        } else if (isPropertyReader) {
          InitializePropertyReflection();
        } else {
          throw new InvalidOperationException();
        }
      }

      /// <summary>
      /// The parameter's type is the declaring type, which matches TInstance. A static field is
      /// read with a null instance, so the argument is ignored. The expression's type is the field
      /// type, so no conversion is needed for TValue.
      /// </summary>
      void InitializeFieldReflection() {
        var instance = Expression.Parameter(field.DeclaringType);
        var fieldExp = Expression.Field(field.IsStatic ? null : instance, field);
        _reader = Expression.Lambda<Func<TInstance, TValue>>(fieldExp, instance).Compile();
      }

      void InitializePropertyReflection() {
        var instance = Expression.Parameter(property.DeclaringType);
        // The property's getter is called directly, with a null instance when that getter is
        // static.
        var propertyGetterCall = Expression.Call(property.GetGetMethod().IsStatic ? null : instance, property.GetGetMethod());
        _reader = Expression.Lambda<Func<TInstance, TValue>>(propertyGetterCall, instance).Compile();
      }
    }
  }

  /// <summary>
  /// A serializable reference to one method, stored as the declaring type's assembly-qualified
  /// name, the method name and the assembly-qualified names of its parameter types, plus a readable
  /// signature. The MethodInfo is resolved lazily from these strings. Get from the base class
  /// returns one shared instance per MethodInfo.
  /// </summary>
  [System.Serializable]
  public class SerializableMethodInfo : ReflectionSerializableCache<MethodInfo, SerializableMethodInfo> {
    public string declaringTypeFqtn;
    public string methodName;
    public string[] parameterTypesFqtn;
    public string signatureString;

    MethodInfo _methodInfo;

    public SerializableMethodInfo() { }

    public MethodInfo methodInfo {
      get {
        if (_methodInfo == null) {
          if (string.IsNullOrEmpty(declaringTypeFqtn)) return null;
          var t = ReflectionHelper.GetTypeFast(declaringTypeFqtn);
          if (t == null) {
            Debug.LogError("FATAL ERROR! Deserialized declaration type in SerializableMethodInfo was null!");
            return null;
          }
          var paramTypes = new Type[parameterTypesFqtn.Length];
          for (int i = 0; i < parameterTypesFqtn.Length; i++) {
            paramTypes[i] = ReflectionHelper.GetTypeFast(parameterTypesFqtn[i]);
          }
          // GetMethod with a name and parameter types searches public methods, instance or static,
          // and matches the parameter types exactly.
          _methodInfo = t.GetMethod(methodName, paramTypes);
        }
        return _methodInfo;
      }
    }

    protected override void Init(MethodInfo m) {
      declaringTypeFqtn = m.DeclaringType.AssemblyQualifiedName;
      methodName = m.Name;
      var paramNames = new List<string>();

      foreach (var p in m.GetParameters()) {
        paramNames.Add(p.ParameterType.AssemblyQualifiedName);
      }

      parameterTypesFqtn = paramNames.ToArray();
      signatureString = CreateMethodSignatureString(m);
    }

    /// <summary>
    /// Builds a display string from short type names. For example, int Add(int a, int b) becomes
    /// "Int32 Add(Int32 a,Int32 b)", with commas and no spaces between arguments.
    /// </summary>
    public static string CreateMethodSignatureString(MethodInfo mi) {
      var args = mi.GetParameters()
        .Select(p => string.Format("{0} {1}", p.ParameterType.Name, p.Name))
        .ToArray();
      var s = string.Format(
        "{0} {1}({2})",
        mi.ReturnType.Name,
        mi.Name,
        string.Join(",", args)
      );
      return s;
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      if (obj.GetType() != GetType()) return false;
      if (ReferenceEquals(this, obj)) return true;
      var other = (SerializableMethodInfo)obj;
      // Equality needs the declaring type, name, signature and every parameter type name to match,
      // in order.
      return string.Equals(declaringTypeFqtn, other.declaringTypeFqtn)
        && string.Equals(methodName, other.methodName)
        && string.Equals(signatureString, other.signatureString)
        && parameterTypesFqtn.SequenceEqual(other.parameterTypesFqtn);
    }

    /// <summary>
    /// Also true when any stored parameter type name is empty, because such a name could not
    /// resolve.
    /// </summary>
    public bool IsNull() {
      return string.IsNullOrEmpty(declaringTypeFqtn)
        || string.IsNullOrEmpty(methodName)
        || parameterTypesFqtn == null
        || parameterTypesFqtn.Any(string.IsNullOrEmpty);
    }
  }

  /// <summary>
  /// A serializable reference to a type, stored as its namespace, short name and assembly-qualified
  /// name, with the Type resolved lazily from that last name. Only fqtn is used for resolution and
  /// for IsNull; typeName serves ToString.
  /// </summary>
  [System.Serializable]
  public class SerializableType : ReflectionSerializableCache<Type, SerializableType> {

    [System.NonSerialized] Type _type;

    public string nameSpace;
    public string typeName;
    public string fqtn;

    public SerializableType() {}

    public bool IsNull() {
      return string.IsNullOrEmpty(fqtn);
    }

    public Type type {
      get {
        // If the name does not resolve, _type stays null and each access repeats the cached
        // lookup.
        if (_type == null) {
          _type = ReflectionHelper.GetTypeFast(fqtn);
        }
        return _type;
      }
    }

    protected override void Init(Type t) {
      nameSpace = t.Namespace;
      typeName = t.Name;
      fqtn = t.AssemblyQualifiedName;
    }

    public override string ToString() {
      return typeName;
    }
  }
}
