/*
 * Turns a scenario definition's scenario and difficulty parameters into name and value rows for
 * display. RegisterProperties clears the list and refills it in a fixed order. Booleans become the
 * localized enabled or disabled strings, and other values go through ToString.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public class ScenarioPropertiesViewFactory
	{
		public List<ScenarioPropertyUIView> properties = new List<ScenarioPropertyUIView>();
		
		private readonly ScenarioLocalizations scenarioLocalizations;
		private readonly GeneralLocalizations generalLocalizations;

		public ScenarioPropertiesViewFactory(ScenarioLocalizations scenarioLocalizations,GeneralLocalizations generalLocalizations)
		{
			this.scenarioLocalizations = scenarioLocalizations;
			this.generalLocalizations = generalLocalizations;
		}
		
		public void Clear()
		{
			properties.Clear();
		}

		public void RegisterProperties(ScenarioDefinition scenarioDefinition)
		{
			// Clearing first means repeated calls replace the rows rather than adding duplicates.
			properties.Clear();
			
			ScenarioParameters scenarioParameters = scenarioDefinition.scenarioParameters;
			WorldParameters worldParameters = scenarioDefinition.worldParameters;
			DifficultyParameters difficultyParameters = scenarioDefinition.difficultyParameters;
			AddBoolProperty(scenarioLocalizations.scenarioPanel.demolishing,scenarioParameters.demolishing);
			AddBoolProperty(scenarioLocalizations.scenarioPanel.bankruptcy,scenarioParameters.bankruptcy);
			AddBoolProperty(scenarioLocalizations.scenarioPanel.loans,scenarioParameters.loans);
			// The loan value is multiplied by one million before short currency formatting, e.g.
			// 2.5 is formatted as 2,500,000.
			AddProperty(scenarioLocalizations.scenarioPanel.money,Currency.ToString(difficultyParameters.loan * 1000000.0f, CurrencyFormat.SHORT));
			// The "P" format multiplies by 100 and adds a percent sign, e.g. 1.25 shows as about
			// 125.00 %, with the exact layout depending on culture.
			AddProperty(scenarioLocalizations.scenarioPanel.prices,difficultyParameters.prices.ToString("P"));
			AddProperty(scenarioLocalizations.scenarioPanel.upkeep,difficultyParameters.upkeep.ToString("P"));
			AddBoolProperty(scenarioLocalizations.scenarioPanel.terraforming,difficultyParameters.terraforming);
		}

		private void AddBoolProperty(string name, bool val)
		{
			// False maps to the localized "disabled" text and true to "enabled".
			properties.Add(new ScenarioPropertyUIView(name, val == false ? generalLocalizations.ui.disabled : generalLocalizations.ui.enabled));
		}
		
		private void AddProperty(string name, object val)
		{
			properties.Add(new ScenarioPropertyUIView(name, val.ToString()));
		}
	}
}
