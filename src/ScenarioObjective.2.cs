using System.Collections.Generic;
using SVGImporter;

namespace ProjectAutomata
{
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

		public override void SetData(IScenarioObjectiveData data)
		{
			base.SetData(data);
			// The cast throws InvalidCastException when data is not a T; a null data passes
			// through as the default of T.
			dataCached = (T) data;
		}

		public override string GetDescription()
		{
			return GetDescription(data);
		}

		/// <summary>
		/// Sealed so every untyped call is funnelled through the strongly typed overload below;
		/// subclasses override that one instead.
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
		/// Relies on the new() constraint so editors can create blank data of the right type
		/// without knowing T.
		/// </summary>
		public override IScenarioObjectiveData CreateData()
		{
			return new T();
		}
	}
}
