/*
 * Builds Formula assets from text and evaluates them with named arguments. Build parses the text
 * the way loading game data would. The assembly attribute makes xUnit run every test in this
 * assembly one at a time, since tests share the engine's static state, such as GameStart's seed.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class FormulaTests
	{
		static Formula Build(string text)
		{
			var formula = ScriptableObject.CreateInstance<Formula>();
			formula.formula = text;
			// The test calls OnGameDataLoaded itself, because this asset is not loaded with the
			// game data.
			formula.OnGameDataLoaded();
			return formula;
		}

		[Fact]
		public void EvaluatesFunctionsAndArguments()
		{
			var formula = Build("ceil(price * 1.5) + max(a, 3)");
			// ceil(3.1*1.5) is ceil(4.65), which is 5, and max(1,3) is 3, so the result is 8. The
			// second call uses "Price" with a=7 and gets 5+7=12, so argument names match
			// regardless of case.
			Assert.Equal(8, formula.EvaluateWithArguments(new Dictionary<string, double> { ["price"] = 3.1, ["a"] = 1 }));
			Assert.Equal(12, formula.EvaluateWithArguments(new Dictionary<string, double> { ["Price"] = 3.1, ["a"] = 7 }));
		}

		[Fact]
		public void UnknownVariableFails()
		{
			var formula = Build("ceil(price * 1.5) + max(a, 3)");
			// Leaving out "a" makes evaluation throw Jace's VariableNotDefinedException.
			Assert.Throws<Jace.VariableNotDefinedException>(() => formula.EvaluateWithArguments(new Dictionary<string, double> { ["price"] = 2 }));
		}

		[Fact]
		public void MalformedFormulaLogsAndBuildsNothing()
		{
			var logged = new List<string>();
			// Only error-level log lines are collected. The listener is removed in finally.
			Application.LogCallback listen = (text, stack, type) => { if (type == LogType.Error) logged.Add(text); };
			Application.logMessageReceivedThreaded += listen;
			try
			{
				var formula = Build("ceil(price * ");
				Assert.Contains(logged, l => l.StartsWith("Error parsing formula"));
				Assert.ThrowsAny<System.Exception>(() => formula.EvaluateWithArguments(new Dictionary<string, double> { ["price"] = 2 }));
			}
			finally
			{
				Application.logMessageReceivedThreaded -= listen;
			}
		}
	}
}
