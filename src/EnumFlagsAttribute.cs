/*
 * Attaches an enum type to a serialized field through a Unity PropertyAttribute, so that drawing
 * code can read `enumType` and treat the field as that enum.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public class EnumFlagsAttribute : PropertyAttribute
    {
        public Type enumType;

        public EnumFlagsAttribute(Type enumType)
        {
            this.enumType = enumType;
        }
    }
}
