using System;

namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// Allows a property to use a custom getter and setter in the inspector
    /// </summary>
    public sealed class GetSetAttribute : PropertyAttribute
    {
        /// <summary>
        /// The target property name
        /// </summary>
        public readonly string name;

        /// <summary>
        /// Flags the property as dirty when changed - useful for properties with wrapped
        /// getters and setters
        /// </summary>
        public bool dirty;

        /// <summary>
        /// Creates a new <see cref="GetSetAttribute"/> instance.
        /// </summary>
        /// <param name="name">The target property name</param>
        public GetSetAttribute(string name)
        {
            // The name is stored as given. Nothing here checks that such a property exists.
            this.name = name;
        }
    }

    /// <summary>
    /// Applies a minimum value to a float field.
    /// </summary>
    public sealed class MinAttribute : PropertyAttribute
    {
        /// <summary>
        /// The minimum value to clamp the float to.
        /// </summary>
        public readonly float min;

        /// <summary>
        /// Initializes a new <see cref="MinAttribute"/>.
        /// </summary>
        /// <param name="min">The minimum value to clamp the float to.</param>
        public MinAttribute(float min)
        {
            // Nothing is clamped here. Any float is stored as given, for the inspector to use.
            this.min = min;
        }
    }

    /// <summary>
    /// Forces a trackball wheel design when used with a Vector4 property. This also flags the property
    /// as a color property.
    /// </summary>
    public sealed class TrackballAttribute : PropertyAttribute
    {
        /// <summary>
        /// The target trackball method name
        /// </summary>
        public readonly string method;

        /// <summary>
        /// Initializes a new <see cref="TrackballAttribute"/>.
        /// </summary>
        /// <param name="method">The target trackball method name</param>
        public TrackballAttribute(string method)
        {
            // Stored as given. Nothing here checks that the method exists.
            this.method = method;
        }
    }

    /// <summary>
    /// Declares a trackball group that can be drawn in a single row in the inspector. Should
    /// be attached to a struct.
    /// </summary>
    public sealed class TrackballGroupAttribute : PropertyAttribute
    {
        /// <summary>
        /// Holds no data. Only its presence on a struct matters.
        /// </summary>
        public TrackballGroupAttribute()
        {
        }
    }
}
