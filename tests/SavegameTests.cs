using System.IO;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class SavegameTests
	{
		[Fact]
		public void AnalysisDictionaryReadsBackWhatItWrote()
		{
			// No game may be running, so only the definition registered below is involved.
			GameStart.Quit();
			var income = ScriptableObject.CreateInstance<AnalysisItemDefinition>();
			income.name = "income";
			// The definition is registered with GameData, so the read side can find the same key
			// that read[income] looks up.
			GameData.instance.RegisterObject(income);
			var written = new BuildingAnalysis.DataDictionary();
			var tree = new TimeTree<BuildingAnalysis.TimeValue>();
			var first = new GameDate(3, 5, 7);
			var second = new GameDate(4, 1, 30);
			tree.Add(first, new BuildingAnalysis.TimeValue { date = first, value = 12.5 });
			tree.Add(second, new BuildingAnalysis.TimeValue { date = second, value = -3 });
			written[income] = tree;

			var stream = new MemoryStream();
			written.Serialize(new BinaryWriter(stream));
			// The stream is rewound so reading starts at the first byte written.
			stream.Position = 0;
			var read = new BuildingAnalysis.DataDictionary();
			read.Deserialize(new BinaryReader(stream));

			Assert.Single(read);
			Assert.Equal(written[income], read[income]);
			// Reading must consume exactly what was written and leave no bytes over.
			Assert.Equal(stream.Length, stream.Position);
		}
	}
}
