/*
 * Holds one name and value pair of text, shown as a scenario property row.
 */
namespace ProjectAutomata
{
	public class ScenarioPropertyUIView
	{
		public ScenarioPropertyUIView(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		public string name { get; set; }
		public string value { get; set; }
	}
}
