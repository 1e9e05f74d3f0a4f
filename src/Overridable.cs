/*
 * Serializable wrappers pairing a value with a flag that says whether it should replace a default.
 */
using System;
using UnityEngine;

namespace ProjectAutomata { 
[Serializable]
public abstract class Overridable
{
    [SerializeField] protected bool _override;

    public bool hasOverride => _override;
}

[Serializable]
public class Overridable<T> : Overridable
{
    public T value;

    /// <summary>
    /// Writes value into the target only when flagged, and returns the flag so the caller knows
    /// whether it was replaced.
    /// </summary>
    public bool Override(ref T toOverride)
    {
        if (_override)
        {
            toOverride = value;
        }

        return _override;
    }

    public void SetOverride(T val)
    {
        value = val;
        _override = true;
    }

    public void Clear()
    {
        _override = false;
        value = default(T);
    }

    /// <summary>
    /// Yields value whether or not the override flag is set.
    /// </summary>
    public static implicit operator T(Overridable<T> from)
    {
        return from.value;
    }
}

[Serializable]
public class OverridableBool : Overridable<bool>
{
}

[Serializable]
public class OverridableFloat : Overridable<float>
{
}

[Serializable]
public class OverridableInt : Overridable<int>
{
}

[Serializable]
public class OverridableColor : Overridable<Color>
{
}

}
