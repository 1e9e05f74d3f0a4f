/*
 * Holds a formula as text in an asset, compiles it into a delegate once game data has loaded, and
 * evaluates it either with a caller's dictionary or with arguments that a provider writes into a
 * pooled dictionary. The listener attribute gives Formula an order of int.MinValue, and GameData
 * sorts listeners in ascending order, so formulas compile before listeners of any higher order
 * run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{

[CreateAssetMenu(fileName = "New Formula", menuName = "Rise of Industry/Formula"), GameDataLoadedListener(int.MinValue)]
public class Formula : ScriptableObject, IGameDataLoadedListener
{
  static ObjectPool<Dictionary<string, double>> _pool = new ObjectPool<Dictionary<string, double>>(MakeArgumetDictionary, CleanupArgumentDictionary);
  
  [TextArea, NonLocalizedField]
  public string formula;

  Func<IDictionary<string, double>, double> _evaluateFunction;
  
  public double EvaluateWithArguments(IDictionary<string, double> arguments)
  {
    return _evaluateFunction(arguments);
  }
  public double Evaluate<TArgumentsProvider>(TArgumentsProvider argumentsProvider)
    where TArgumentsProvider : IFormulaArgumentsProvider
  {
    // The pooled dictionary is lent to the provider and to the evaluation, and it goes back to the
    // pool only after the result is in hand.
    var dict = _pool.Get();
    argumentsProvider.GetFormulaArguments(dict);
    var res = EvaluateWithArguments(dict);
    _pool.Return(dict);
    return res;
  }

  public void OnGameDataLoaded()
  {
    try
    {
      // If Build throws, the error is logged and _evaluateFunction keeps its previous value, which
      // is null if the formula never built.
      _evaluateFunction = CalculationEngine.instance.Build(formula);
    }
    catch (Exception e)
    {
      Debug.LogError(string.Format("Error parsing formula '{0}'.", name));
      Debug.LogException(e);
    }
  }

  /// <summary>
  /// Argument names match regardless of case, so a provider that writes "Level" satisfies a formula
  /// that uses "level".
  /// </summary>
  private static Dictionary<string, double> MakeArgumetDictionary() => new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
  private static void CleanupArgumentDictionary(Dictionary<string, double> dict)
  {
      // This is the pool's cleanup step, and clearing it stops one evaluation's arguments from
      // reaching the next user of the dictionary.
      dict.Clear();
  }
}

/// <summary>
/// Passing this to Evaluate evaluates the formula with an empty argument set.
/// </summary>
public struct NoFormulaArgs : IFormulaArgumentsProvider
{
  public void GetFormulaArguments(IDictionary<string, double> arguments) { }
}

}
