/*
 * Round-trips game data through binary writers and readers. It checks that what is read back
 * equals what was written and that reading stops exactly where writing ended.
 */
using System.Collections.Generic;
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
			// Runs with no game loaded, and the item is registered with GameData because the
			// dictionary read back is indexed by this same instance.
			GameStart.Quit();
			var income = ScriptableObject.CreateInstance<AnalysisItemDefinition>();
			income.name = "income";
			GameData.instance.RegisterObject(income);
			var written = new BuildingAnalysis.DataDictionary();
			var tree = new TimeTree<BuildingAnalysis.TimeValue>();
			var first = new GameDate(3, 5, 7);
			var second = new GameDate(4, 1, 30);
			// Two dates each hold one value, one of them negative, so the sign must survive the
			// round trip.
			tree.Add(first, new BuildingAnalysis.TimeValue { date = first, value = 12.5 });
			tree.Add(second, new BuildingAnalysis.TimeValue { date = second, value = -3 });
			written[income] = tree;

			var stream = new MemoryStream();
			written.Serialize(new BinaryWriter(stream));
			stream.Position = 0;
			var read = new BuildingAnalysis.DataDictionary();
			read.Deserialize(new BinaryReader(stream));

			Assert.Single(read);
			Assert.Equal(written[income], read[income]);
			// A position equal to the length shows the reader consumed every byte the writer
			// produced.
			Assert.Equal(stream.Length, stream.Position);
		}

		[Fact]
		public void AValueOfATypeOutsideTheGameIsNotReadBack()
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			Serializer.Serialize(writer, new Dictionary<int, int> { { 1, 2 } });
			// System.Version is no game type, so it reads back as null, yet the final check shows
			// its bytes are still consumed, leaving nothing misaligned.
			Serializer.Serialize(writer, new System.Version(1, 2));
			stream.Position = 0;
			var reader = new BinaryReader(stream);
			Assert.Equal(2, ((Dictionary<int, int>)Serializer.Deserialize(reader))[1]);
			Assert.Null(Serializer.Deserialize(reader));
			Assert.Equal(stream.Length, stream.Position);
		}
	}
}
