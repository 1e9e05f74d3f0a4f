using System;
using UnityEngine;
using System.Collections.Generic;
using SVGImporter;

namespace ProjectAutomata
{
	[SavegameGameDataObject(gameDataType = "scenarioObjectives")]
	public abstract class ScenarioObjective : ScenarioElement
	{
		protected IScenarioObjectiveData serializedData;

		/// <summary>
		/// Hides the base property rather than overriding it, so calls made through the
		/// ScenarioElement type still get false.
		/// </summary>
		public virtual bool pollingEnabled { get { return false; } }

		public virtual bool CheckCompleted(object action) { return false; }
		public virtual float GetProgress() { return 0.0f; }
		public virtual bool PollCompletedOnDayEnd(GameDate today) { return false; }
		public virtual void SetData(IScenarioObjectiveData data) { serializedData = data; }
		public virtual bool Validate(IScenarioObjectiveData data, ScenarioLocalizations localizations, IList<string> messages)
		{
			return true;
		}

		public virtual IScenarioObjectiveData CreateData()
		{
			return new EmptyData();
		}

		public override string GetDescription()
		{
			return GetDescription(serializedData);
		}
		public override SVGAsset GetIcon()
		{
			return GetIcon(serializedData);
		}

		/// <summary>
		/// With no data the logic counts as Normal, so an objective is required unless marked
		/// otherwise.
		/// </summary>
		public bool IsOptional => GetBoolLogic(serializedData) == ScenarioObjectiveBoolLogicType.Optional;

		public bool IsNormal => GetBoolLogic(serializedData) == ScenarioObjectiveBoolLogicType.Normal;

		public ScenarioObjectiveBoolLogicType GetBoolLogic(IScenarioObjectiveData data)
		{
			return data?.boolLogicType ?? ScenarioObjectiveBoolLogicType.Normal;
		}

		public virtual string GetDescription(IScenarioObjectiveData data)
		{
			return category.uiDescriptionFormat;
		}

		public virtual SVGAsset GetIcon(IScenarioObjectiveData data)
		{
			return category?.svgIcon;
		}

		[Serializable, SavegameSpecialSerialized]
		public class EmptyData : IScenarioObjectiveData
		{
			[SerializeField, SavegameSerialized]
			private ScenarioObjectiveBoolLogicType _boolLogicType;

			public ScenarioObjectiveBoolLogicType boolLogicType
			{
				get => _boolLogicType;
				set => _boolLogicType = value;
			}

			/// <summary>
			/// Shallow copy; fine here since the only field is an enum.
			/// </summary>
			public virtual IScenarioObjectiveData Clone()
			{
				return (IScenarioObjectiveData) MemberwiseClone();
			}
		}
	}
}
