/*
 * Reconciles a destination list of view models with a source list in place. For each source, the
 * first view model accepted by compareFnc is kept. View models that match no source are removed,
 * and sources with no match get a view model from constructor, appended at the end. Kept items
 * keep their existing order, so the destination does not follow the source order.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
	public class ViewModelUtils
	{
		public static void SynchronizeViewModels<TSrc, TVM>(List<TSrc> source, List<TVM> destination, System.Func<TSrc, TVM, bool> compareFnc, System.Func<TSrc, TVM> constructor) where TVM : class
		{
			List<TSrc> newViewModelSources = new List<TSrc>();
			List<TVM> viewModelsWithSrc = new List<TVM>();

			foreach (var src in source)
			{
				TVM vm = null;
				foreach (var existingVm in destination)
				{
					if (compareFnc(src, existingVm))
					{
						vm = existingVm;
						break;
					}
				}

				// ReferenceEquals, because TVM is only constrained to class and its == operator
				// may be overloaded.
				if (!ReferenceEquals(vm, null))
				{
					viewModelsWithSrc.Add(vm);
				}
				else
				{
					newViewModelSources.Add(src);
				}
			}

			// A view model matched by several sources is still kept only once.
			destination.RemoveAll(arg => !viewModelsWithSrc.Contains(arg));

			destination.AddRange(newViewModelSources.Select(src => constructor(src)).ToList());
		}
	}
}
