/*
 * Writes the running world and a scenario definition into a mod folder under the persistent data
 * path. The world goes to assets/<name>.world and the definition, wrapped with its type name, goes
 * to content/<name>.json. The path helpers create the mod folder, a desc.json descriptor and any
 * subfolder on demand, so callers can write files without preparing directories first.
 */
using UnityEngine;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata
{
	/// <summary>
	/// <para>Exports a scenario to be included in a mod. Does not alter the original game files.</para>
	/// 
	/// <para>Works at runtime.</para>
	/// </summary>
	public class ScenarioExporter : MonoBehaviour
	{
		/// <summary>
		/// If file already exists, it will be overwritten. Each id needs to be unique.
		/// </summary>
		public string exportedScenariosModName = "ExportedScenarios";

		/// <summary>
		/// Replaces definition.worldData with a fresh export of the running world before anything
		/// is serialized, so the definition object itself is changed. The content model is built
		/// only after that, from the updated definition.
		/// </summary>
		public void Export(ScenarioDefinition definition)
		{
			var name = GetDefinitionName(definition);

			// build data, store references/fill arrays, etc.
			var worldDataPath = GetExportedScenariosModPath("assets", $"{name}.world");
			definition.worldData = RuntimeWorldDataExporter.ExportWorld();
			definition.worldData.name = name;
			WorldDataSerializer.Serialize(worldDataPath, definition.worldData);


			var definitionContentModel = CCScenarioDefinitionModel.FromRuntimeType(definition);
			var definitionPath = GetExportedScenariosModPath("content", $"{name}.json");
			var content = new JObject();
			content["type"] = typeof(ScenarioDefinition).FullName;
			content["object"] = JObject.FromObject(definitionContentModel);
			File.WriteAllText(definitionPath, JsonConvert.SerializeObject(content, Formatting.Indented));
		}

		/// <summary>
		/// Joins scenario name and id with a dash, then turns any spaces left after
		/// ReplaceIllegalNameCharacters into underscores.
		/// </summary>
		private string GetDefinitionName(ScenarioDefinition definition)
		{
			return Utils.ReplaceIllegalNameCharacters($"{definition.scenarioParameters.scenarioName}-{definition.id}")
				.Replace(' ', '_');
		}

		/// <summary>
		/// Matches on the end of each full path, so a name such as "Scenario-&lt;id&gt;.json"
		/// written by Export also counts. Calling this creates the content folder if it is missing.
		/// </summary>
		public bool CheckDuplicateScenarioFiles(string id)
		{
			var searchedFile = $"{id}.json";
			var files = Directory.GetFiles(GetExportedScenariosModPath("content"));
			return files.Any(f => f.EndsWith(searchedFile));
		}

		/// <summary>
		/// Builds persistentDataPath/&lt;mod load path or
		/// "Mods"&gt;/&lt;exportedScenariosModName&gt;. If the mod load path is already absolute,
		/// Path.Combine returns it and persistentDataPath is dropped. desc.json, with an empty
		/// dependency list, is written only when none exists, so an edited descriptor is kept.
		/// </summary>
		public string GetExportedScenariosModPath(bool createModIfNotExisting = true)
		{
			string path = ModLoader.instance?.modLoadPath ?? "Mods";
			path = System.IO.Path.Combine(path, exportedScenariosModName);

			// The folder the mod loader reads its mods folder from.
			var gameFolder = Application.persistentDataPath;
			path = System.IO.Path.Combine(gameFolder, path);

			if (createModIfNotExisting)
			{

				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}

				string descPath = System.IO.Path.Combine(path, "desc.json");
				if(!File.Exists(descPath))
				{
					var desc = new ModDesc()
					{
						name = "Exported Scenarios",
						dependencies = new string[0]
					};
					File.WriteAllText(descPath, JsonConvert.SerializeObject(desc, Formatting.Indented));
				}
			}

			return path;
		}

		/// <summary>
		/// Always goes through the creating overload, so the mod root and its descriptor exist
		/// before the subfolder is made.
		/// </summary>
		private string GetExportedScenariosModPath(string modSubfolder)
		{
			var parentPath = GetExportedScenariosModPath();
			var path = System.IO.Path.Combine(parentPath, modSubfolder);
			if(!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			return path;
		}

		private string GetExportedScenariosModPath(string modSubfolder, string fileName)
		{
			return System.IO.Path.Combine(GetExportedScenariosModPath(modSubfolder), fileName);
		}
	}
}
