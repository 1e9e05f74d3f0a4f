using System;
using UnityEngine;

namespace SVGImporter.Utils
{
    /// <summary>
    /// Each setter assigns only when the value differs. It returns whether an assignment happened,
    /// so callers can tell that something changed.
    /// </summary>
    public static class SVGPropertyUtility
    {
        ///  <summary>
        ///  Sets a <c>Color</c> value on a property after comparing the values
        ///  </summary>
        ///  <param name="currentValue">
        ///  Value of the <c>Color</c> Property.
        ///  </param>
        ///  <param name="newValue">
        ///  Target Value that the property will take.
        ///  </param>
        ///  <returns>
        ///  A <c>bool</c>, returns false if the properties are equals.
        ///  A <c>bool</c>, it will be true if the properties are different, indicating that value has been changed.
        ///  </returns>
        public static bool SetColor(ref Color currentValue, Color newValue)
        {
            // Channels are compared with exact float equality, so any tiny difference counts as a
            // change. A NaN channel never compares equal and is always reported as changed.
            if (currentValue.r == newValue.r && currentValue.g == newValue.g
                                             && currentValue.b == newValue.b && currentValue.a == newValue.a)
                return false;

            currentValue = newValue;
            return true;
        }

        ///  <summary>
        ///  Sets a <c>Struct</c> value on a property after comparing the values
        ///  </summary>
        ///  <param name="currentValue">
        ///  Value of the <c>Struct</c> Property.
        ///  </param>
        ///  <param name="newValue">
        ///  Target Value that the property will take.
        ///  </param>
        ///  <returns>
        ///  A <c>bool</c>, returns false if the properties are equals.
        ///  A <c>bool</c>, it will be true if the properties are different, indicating that value has been changed.
        ///  </returns>
        public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
        {
            // Uses the struct's Equals. Without an override, ValueType.Equals compares field by
            // field and boxes both values.
            if (currentValue.Equals(newValue))
                return false;

            currentValue = newValue;
            return true;
        }

        ///  <summary>
        ///  Sets a <c>Class</c> value on a property after comparing the values
        ///  </summary>
        ///  <param name="currentValue">
        ///  Value of the <c>Class</c> Property.
        ///  </param>
        ///  <param name="newValue">
        ///  Target Value that the property will take.
        ///  </param>
        ///  <returns>
        ///  A <c>bool</c>, returns false if the properties are equals.
        ///  A <c>bool</c>, it will be true if the properties are different, indicating that value has been changed.
        ///  </returns>
        public static bool SetClass<T>(ref T currentValue, T newValue) where T : class
        {
            // Two nulls count as equal, and null against non-null is a change. Otherwise the
            // current value's Equals decides, so a type with value equality ignores an equal but
            // distinct instance.
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
                return false;

            currentValue = newValue;
            return true;
        }
    }

}
