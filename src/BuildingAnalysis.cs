/*
 * Records per-building statistics as dated numeric samples, with one time-keyed tree per analysis
 * item definition, and also keeps a running sum and entry count per item so the lifetime total or
 * mean can be read without walking the tree. LogAnalysisData writes to both stores under today's
 * date. The date-range queries read only the tree and fold it with AccumulateValue, which sums or
 * averages according to the item's processing type. Both dictionaries go into savegames through
 * nested dictionary types that store the item by name and each date as a day count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata {

	[SavegameEntityComponent]
	public class BuildingAnalysis : BuildingBehaviour {
		/// <summary>
		/// Keys are the item definitions that have been initialized or logged, and each value holds
		/// that item's samples keyed by date.
		/// </summary>
		[SavegameSerialized]
		DataDictionary data = new DataDictionary();

		/// <summary>
		/// Holds a running sum and count per item, kept in step with data by LogAnalysisData.
		/// Remove never touches it, so it keeps counting samples that have been trimmed from the
		/// trees.
		/// </summary>
		[SavegameSerialized]
		OverallValues overallCache = new OverallValues();

		public IEnumerable<AnalysisItemDefinition> GetAllAnalysisItemDefs() {
			return data.Keys;
		}

		public void InitializeAnalysisItemDefUsages(params AnalysisItemDefinition[] itemDefs) {
			foreach (var itemDef in itemDefs) {
				InitializeAnalysisItemDefUsage(itemDef);
			}
		}

		public void InitializeAnalysisItemDefUsage(AnalysisItemDefinition itemDef) {
			// Null definitions and ones already known are ignored, so calling this again never
			// wipes existing history.
			if (itemDef == null || data.ContainsKey(itemDef))
				return;
			data.Add(itemDef, new TimeTree<TimeValue>());
			overallCache.Add(itemDef, new OverallValue());
		}

		/// <summary>
		/// An unknown item yields an empty result through GetTree instead of an error. preAlloc is
		/// passed on to the tree's GetAll.
		/// </summary>
		public List<TimeValue> GetValues(AnalysisItemDefinition itemDef, List<TimeValue> preAlloc = null) {
			return GetTree(itemDef).GetAll(preAlloc);
		}

		/// <summary>
		/// Called when want to send data about itemDef with single value
		/// to additional data. 
		/// </summary>
		/// <param name="itemDef"></param>
		/// <param name="analysisValue"></param>
		public void LogAnalysisData(AnalysisItemDefinition itemDef, double analysisValue) {
			TimeTree<TimeValue> tree = null;
			if (!data.TryGetValue(itemDef, out tree)) {
				tree = new TimeTree<TimeValue>();
				data.Add(itemDef, tree);
			}

			// The sample is stamped with the current game day twice: once as the tree key and once
			// inside the stored value.
			tree.Add(TimeManager.instance.today, new TimeValue() { date = TimeManager.instance.today, value = analysisValue });

			//cache update
			OverallValue ov = null;
			if (!overallCache.TryGetValue(itemDef, out ov)) {
				ov = new OverallValue();
				overallCache.Add(itemDef, ov);
			}

			ov.AddValue(analysisValue);
		}


		public IEnumerable<TimeValue> GetValues(AnalysisItemDefinition itemDef, GameDate from, GameDate to) {
			return GetTree(itemDef).GetInRange(from, to, null);
		}


		public double GetOverallValue(AnalysisItemDefinition itemDef) {
			OverallValue ov = null;

			if (!overallCache.TryGetValue(itemDef, out ov)) {
				// An item that was never initialized or logged reports zero.
				return 0.0;
			}

			// Example: a sum of 30 over 3 entries gives 10 when AVERAGED and 30 otherwise. With
			// zero entries the divisor is clamped to 1, so the result is 0 rather than NaN.
			return ov.GetValue(itemDef.processingType);
		}

		public double GetOverallValue(AnalysisItemDefinition itemDef, GameDate from, GameDate to) {
			var values = GetValues(itemDef, from, to);
			return AccumulateValue(values, itemDef.processingType);
		}

		public float GetLastYearValue(AnalysisItemDefinition itemDef) {
			// The range starts on 1 January of the previous calendar year and spans one
			// GamePeriod.year. For example, in year 5 it starts in year 4.
			GameDate from = new GameDate(TimeManager.instance.today.Year - 1, 1, 1);
			return (float)GetOverallValue(itemDef, from, from + GamePeriod.year);
		}


		public float GetLastMonthValue(AnalysisItemDefinition itemDef) {
			//today should be first day of month so analysis values from today - 1day
			//are last month data
			GameDate dateEnd = TimeManager.instance.today - new GamePeriod(0, 1, TimeManager.instance.day - 2);
			return (float)GetOverallValue(itemDef, dateEnd, dateEnd + GamePeriod.month);
		}

		public void Remove(GameDate from, GameDate to) {
			// Only the dated trees are trimmed. GetOverallValue without dates still includes the
			// removed samples through overallCache.
			foreach (var tree in data.Values) {
				tree.RemoveRange(from, to);
			}
		}

		/// <summary>
		/// Example: the values 2, 4 and 9 sum to 15. AVERAGED returns 5 and any other type returns
		/// 15. An empty sequence returns 0 in both cases.
		/// </summary>
		private double AccumulateValue(IEnumerable<TimeValue> values, AnalysisItemOverallProcessingType processingType) {
			double result = 0.0;
			int entriesCount = 0;
			foreach (var value in values) {
				result += value.value;
				entriesCount++;
			}

			if (processingType == AnalysisItemOverallProcessingType.AVERAGED
				&& entriesCount > 0) {
				result /= entriesCount;
			}

			return result;
		}

		/// <summary>
		/// For an unknown item this returns a fresh tree that is not stored, so anything added to
		/// it would be lost. The callers here only read from it.
		/// </summary>
		TimeTree<TimeValue> GetTree(AnalysisItemDefinition itemDef) {
			TimeTree<TimeValue> tree = null;
			if (!data.TryGetValue(itemDef, out tree)) {
				return new TimeTree<TimeValue>();
			}

			return tree;
		}

		[SavegameSpecialSerialized]
		public class DataDictionary : SavegameDictionary<AnalysisItemDefinition, TimeTree<TimeValue>> {
			/// <summary>
			/// Record layout is the item name, the sample count, then for each sample its date as a
			/// day count followed by its value. DeserializeKeyValue must read in this same order.
			/// </summary>
			protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<AnalysisItemDefinition, TimeTree<TimeValue>> kvp) {
				writer.Write(kvp.Key.name);
				writer.Write(kvp.Value.count);

				foreach (var value in kvp.Value) {
					writer.Write(value.Key.CountDays());
					writer.Write(value.Value.value);
				}
			}

			protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<AnalysisItemDefinition, TimeTree<TimeValue>> kvp) {
				// The sample block is consumed whether or not the definition resolves, which keeps
				// the stream positioned at the next record. found reports whether the item was
				// resolved.
				bool found = GameData.instance.TryGetAsset(reader, out AnalysisItemDefinition def);
				var tree = new TimeTree<TimeValue>();
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++) {
					// Subtracting one before adding to MIN_DATE means a stored count of 1 maps to
					// MIN_DATE itself.
					GameDate date = GameDate.MIN_DATE.AddDays(reader.ReadInt32() - 1);
					tree.Add(date, new TimeValue() { date = date, value = reader.ReadDouble() });
				}
				kvp = new KeyValuePair<AnalysisItemDefinition, TimeTree<TimeValue>>(def, tree);
				return found;
			}
		}

		[SavegameSpecialSerialized]
		public class OverallValues : SavegameDictionary<AnalysisItemDefinition, OverallValue> {
			protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<AnalysisItemDefinition, OverallValue> kvp) {
				writer.Write(kvp.Key.name);
				// The count is written before the value, which is the order the reader below
				// expects.
				writer.Write(kvp.Value.entryCount);
				writer.Write(kvp.Value.value);
			}

			protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<AnalysisItemDefinition, OverallValue> kvp) {
				bool found = GameData.instance.TryGetAsset(reader, out AnalysisItemDefinition def);
				// Object initializers run in textual order, so entryCount is read before value,
				// matching the write order.
				kvp = new KeyValuePair<AnalysisItemDefinition, OverallValue>(def, new OverallValue() { entryCount = reader.ReadInt32(), value = reader.ReadDouble() });
				return found;
			}
		}

		[Serializable]
		internal class SerializedAnalysis {

			public SavegamePrefabIdentifier def;
			public GameDate date;
			public double amount;
		}

		[Serializable]
		public class OverallValue {
			public int entryCount;
			public double value;
			public SavegamePrefabIdentifier itemDef;

			public OverallValue() {
				this.entryCount = 0;
				this.value = 0;
			}

			public void AddValue(double value) {
				this.value += value;
				this.entryCount++;
			}

			public double GetValue(AnalysisItemOverallProcessingType processingType) {
				return processingType == AnalysisItemOverallProcessingType.AVERAGED ? value / Mathf.Max(entryCount, 1) : value;
			}
		}

		[Serializable]
		public struct TimeValue {
			public GameDate date;
			public double value;
		}
	}
}
