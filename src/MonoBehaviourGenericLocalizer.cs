using System.Linq;
using System.Reflection;

namespace ProjectAutomata
{
	/// <summary>
	/// Specialization of <see cref="GenericLocalizer"/> except used for localizing types that descend
	/// from <see cref="UnityEngine.MonoBehaviour"/>.
	/// </summary>
	public class MonoBehaviourGenericLocalizer : GenericLocalizer
	{
		public override bool CanLocalize(object obj)
		{
			// Localize all MonoBehaviour objects that are annotated with the LocalizedType attribute
			return obj is UnityEngine.MonoBehaviour &&
			       obj.GetType().GetCustomAttributes(typeof(LocalizedTypeAttribute), true).Any();
		}

		protected override string GetKeyPrefix(object target)
		{
			var monoBehaviour = (UnityEngine.MonoBehaviour)target;
			// The prefix joins the type name with the GameObject name, so renaming either one
			// changes every key and the case is kept.
			return string.Format("{0}.{1}", monoBehaviour.GetType().Name, monoBehaviour.name);
		}
	}
}
