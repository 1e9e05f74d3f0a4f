/*
 * Defines scenario objectives whose state lives in separate data objects. The manager creates data
 * with CreateData and hands it over with SetData. The objective then answers completion checks,
 * polls, progress, description and icon from that data. The generic subclass keeps a typed copy of
 * the same reference and routes the untyped description, icon and validation overrides to typed
 * overloads by casting. Bool logic counts as Normal when no data is set.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SVGImporter;

namespace ProjectAutomata
{
	[SavegameGameDataObject(gameDataType = "scenarioObjectives")]
	public abstract class ScenarioObjective : ScenarioElement
	{
		/// <summary>
		/// Holds whatever SetData or the data setter last assigned; it is null until one of them
		/// runs.
		/// </summary>
		protected IScenarioObjectiveData serializedData;

		public IScenarioObjectiveData data
		{
			get { return serializedData; }
			set { serializedData = value; }
		}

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
		/// Both checks treat null data as Normal, so an objective without data is required, not
		/// optional.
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
			/// MemberwiseClone copies fields shallowly, so a derived data type with reference
			/// fields shares those objects with its clone.
			/// </summary>
			public virtual IScenarioObjectiveData Clone()
			{
				return (IScenarioObjectiveData) MemberwiseClone();
			}
		}
	}

	/// <summary>
	/// A ScenarioObjective with a concrete data type for a specific ScenarioObjective implementation.
	/// </summary>
	/// <typeparam name="T">The actual data type of the ScenarioObjective.</typeparam>
	public abstract class ScenarioObjective<T> : ScenarioObjective where T : IScenarioObjectiveData, new()
	{
		/// <summary>
		/// Cached reference for strongly-typed data access.
		/// </summary>
		private T dataCached;

		protected ScenarioObjective()
		{ }

		/// <summary>
		/// Hides the untyped data property. The setter writes both fields, so typed and untyped
		/// reads return the same object.
		/// </summary>
		public T data
		{
			get { return dataCached; }
			set
			{
				dataCached = value;
				// Set the base class value as well.
				base.data = value;
			}
		}

		/// <summary>
		/// Stores the reference in both places; data of any type other than T makes the cast throw.
		/// </summary>
		public override void SetData(IScenarioObjectiveData data)
		{
			base.SetData(data);
			dataCached = (T) data;
		}

		public override string GetDescription()
		{
			return GetDescription(data);
		}

		/// <summary>
		/// Sealed so that derived objectives override the typed overloads, which receive the cast
		/// data.
		/// </summary>
		sealed public override string GetDescription(IScenarioObjectiveData data)
		{
			return GetDescription((T) data);
		}

		sealed public override SVGAsset GetIcon(IScenarioObjectiveData data)
		{
			return GetIcon((T) data);
		}

		public virtual string GetDescription(T data)
		{
			return category.uiDescriptionFormat;
		}

		public virtual SVGAsset GetIcon(T data)
		{
			return category?.svgIcon;
		}

		public sealed override bool Validate(IScenarioObjectiveData data, ScenarioLocalizations localizations, IList<string> messages)
		{
			return Validate((T) data, localizations, messages);
		}

		public virtual bool Validate(T data, ScenarioLocalizations localizations, IList<string> messages)
		{
			return true;
		}

		/// <summary>
		/// Gives each new objective a fresh T built by its parameterless constructor, and
		/// ValidateScenarioData uses this for empty slots.
		/// </summary>
		public override IScenarioObjectiveData CreateData()
		{
			return new T();
		}
	}
}
