/*
 * Looks up an enum value by name, ignoring case, comparing the string with ToString() of each
 * value from Enum.GetValues; the first match wins. A null string, or one matching no single value,
 * returns false with default(T).
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public static class Enum<T>
    {
        public static bool TryParse(string value, out T t)
        {
            if (value == null)
            {
                t = default(T);
                return false;
            }

            T[] values = (T[])Enum.GetValues(typeof(T));
            for (int i = 0; i < values.Length; i++)
            {
                if (value.Equals(values[i].ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    t = values[i];
                    return true;
                }
            }

            t = default(T);
            return false;
        }
    }
}
