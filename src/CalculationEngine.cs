/*
 * Wraps the Jace expression engine so that it parses numbers with the invariant culture and adds
 * ceil, round and sign, and exposes one shared instance that is created on first use.
 */
using System;
using Jace;

namespace ProjectAutomata
{

public class CalculationEngine : Jace.CalculationEngine
{
  private static CalculationEngine _instance;
  public static CalculationEngine instance => _instance ?? (_instance = new CalculationEngine());

  public CalculationEngine() : base(System.Globalization.CultureInfo.InvariantCulture)
  {
    AddCustomFunctions();
  }

  protected virtual void AddCustomFunctions()
  {
    AddFunction("ceil", System.Math.Ceiling);
    AddFunction("round", System.Math.Round);
    AddFunction("sign", Sign);
  }

  private static double Sign(double x)
  {
    return System.Math.Sign(x);
  }
}

}
