using System;
using UnityEngine;

namespace SVGImporter.Utils
{
    /// <summary>
    /// Tests whether one handler is already part of a multicast delegate, because += would add a
    /// second copy of it.
    /// </summary>
    public static class SVGDeleagate
    {
        ///  <summary>
        ///  Check if an <c>Action</c> has already been registered.
        ///  </summary>
        ///  <param name="source">
        ///  Reference to the Delegate. Ej. ProjectUtility.spinnerBackgroundHandleTryAgainDelegate
        ///  </param>
        ///  <param name="compare">
        ///  Target depe to compare and check if it is already registered. Ej. SpinnerBackgroundHandleTryAgain
        ///  </param>
        ///  <returns>A <c>bool</c> indicating whether the delegate was registered.</returns>
        public static bool IsRegistered(Delegate source, Action compare)
        {
            // A null source has no subscribers, so nothing can match.
            if (source == null || compare == null)
                return false;

            // The list is split into single handlers because comparing the whole delegate would
            // match only when it held exactly one handler.
            Delegate[] actionListeners = source.GetInvocationList();
            if (actionListeners == null || actionListeners.Length == 0)
                return false;

            for (int i = 0; i < actionListeners.Length; i++)
            {
                // Delegate equality needs the same type, target and method. A delegate rebuilt
                // from the same instance method matches, but separately written lambdas do not. A
                // multicast compare never equals any single entry.
                if (actionListeners[i].Equals(compare))
                    return true;
            }

            return false;
        }

        ///  <inheritdoc cref="IsRegistered"/>
        ///  <typeparam name="T">Type of the <c>Action</c>.</typeparam>
        public static bool IsRegistered<T>(Delegate source, Action<T> compare)
        {
            // Same steps as the non-generic overload; only the handler type differs.
            if (source == null || compare == null)
                return false;

            Delegate[] actionListeners = source.GetInvocationList();
            if (actionListeners == null || actionListeners.Length == 0)
                return false;

            for (int i = 0; i < actionListeners.Length; i++)
            {
                if (actionListeners[i].Equals(compare))
                    return true;
            }

            return false;
        }

        ///  <inheritdoc cref="IsRegistered"/>
        ///  <typeparam name="T1">Type of the first argument of the <c>Action</c>.</typeparam>
        ///  <typeparam name="T2">Type of the second argument of the <c>Action</c>.</typeparam>
        public static bool IsRegistered<T1, T2>(Delegate source, Action<T1, T2> compare)
        {
            // Same steps as the other overloads, for two-argument handlers.
            if (source == null || compare == null)
                return false;

            Delegate[] actionListeners = source.GetInvocationList();
            if (actionListeners == null || actionListeners.Length == 0)
                return false;

            for (int i = 0; i < actionListeners.Length; i++)
            {
                if (actionListeners[i].Equals(compare))
                    return true;
            }

            return false;
        }

        ///  <inheritdoc cref="IsRegistered"/>
        ///  <typeparam name="T1">Type of the first argument of the <c>Action</c>.</typeparam>
        ///  <typeparam name="T2">Type of the second argument of the <c>Action</c>.</typeparam>
        ///  <typeparam name="T3">Type of the third argument of the <c>Action</c>.</typeparam>
        public static bool IsRegistered<T1, T2, T3>(Delegate source, Action<T1, T2, T3> compare)
        {
            // Same steps as the other overloads, for three-argument handlers.
            if (source == null || compare == null)
                return false;

            Delegate[] actionListeners = source.GetInvocationList();
            if (actionListeners == null || actionListeners.Length == 0)
                return false;

            for (int i = 0; i < actionListeners.Length; i++)
            {
                if (actionListeners[i].Equals(compare))
                    return true;
            }

            return false;
        }

        ///  <inheritdoc cref="IsRegistered"/>
        ///  <typeparam name="T1">Type of the first argument of the <c>Action</c>.</typeparam>
        ///  <typeparam name="T2">Type of the second argument of the <c>Action</c>.</typeparam>
        ///  <typeparam name="T3">Type of the third argument of the <c>Action</c>.</typeparam>
        ///  <typeparam name="T4">Type of the fourth argument of the <c>Action</c>.</typeparam>
        public static bool IsRegistered<T1, T2, T3, T4>(Delegate source, Action<T1, T2, T3, T4> compare)
        {
            // Same steps as the other overloads, for four-argument handlers.
            if (source == null || compare == null)
                return false;

            Delegate[] actionListeners = source.GetInvocationList();
            if (actionListeners == null || actionListeners.Length == 0)
                return false;

            for (int i = 0; i < actionListeners.Length; i++)
            {
                if (actionListeners[i].Equals(compare))
                    return true;
            }

            return false;
        }
    }

}
