/*
 * Base classes for scenario constraints, which report failure by polling or in response to an
 * action, along with progress, a description and an icon built from their data. The non-generic
 * base stores the data as an interface; by default it never fails and reports zero progress. The
 * generic subclass keeps a typed copy of the same data, casts incoming interface data to T and
 * forwards it to typed overloads, so subclasses override only those.
 */
namespace ProjectAutomata {
public abstract class ScenarioConstraint : ScenarioElement
{
	protected IScenarioConstraintData data;

	public virtual bool PollFailed()
	{
		return false;
	}

	public virtual bool CheckFailed(object action)
	{
		return false;
	}

	public virtual void SetData(IScenarioConstraintData data)
	{
		this.data = data;
	}

	public virtual IScenarioConstraintData CreateData()
	{
		// Used when a constraint has no data type of its own.
		return new EmptyData();
	}

	public override string GetDescription()
	{
		return GetDescription(this.data);
	}

	public virtual string GetDescription(IScenarioConstraintData data)
	{
		return category.uiDescriptionFormat;
	}

	public virtual SVGImporter.SVGAsset GetIcon(IScenarioConstraintData data)
	{
		return category?.svgIcon;
	}

	public virtual float GetProgress()
	{
		return 0;
	}

	private struct EmptyData : IScenarioConstraintData
	{
		public IScenarioConstraintData Clone()
		{
			return (EmptyData)MemberwiseClone();
		}
	}
}

public abstract class ScenarioConstraint<T>
	: ScenarioConstraint
	where T : IScenarioConstraintData, new()
{
	private T dataCached;
	public new T data
	{
		// Assigning through this property changes only the typed copy; SetData updates both this
		// copy and the base field.
		get => dataCached;
		set => dataCached = value;
	}

	public override void SetData(IScenarioConstraintData data)
	{
		base.SetData(data);
		dataCached = (T)data;
	}

	public override string GetDescription()
	{
		return GetDescription(this.data);
	}

	public sealed override string GetDescription(IScenarioConstraintData data)
	{
		// Data of a type other than T throws InvalidCastException here.
		return GetDescription((T)data);
	}

	public sealed override SVGImporter.SVGAsset GetIcon(IScenarioConstraintData data)
	{
		return GetIcon((T)data);
	}

	public virtual string GetDescription(T data)
	{
		return category.uiDescriptionFormat;
	}

	public virtual SVGImporter.SVGAsset GetIcon(T data)
	{
		return category?.svgIcon;
	}

	public override IScenarioConstraintData CreateData()
	{
		return new T();
	}
}
}
