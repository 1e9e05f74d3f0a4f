/*
 * A building requirement that fails while any transport-error provider component on the same
 * GameObject reports errors. It turns each reported error into a notification aimed at the
 * building. Notifications are cached per error context, so each poll refreshes the same objects.
 * Awake fills the provider list and the building reference, so it must run before either public
 * method.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class BuildingRequirementTransportError : BuildingRequirementBase
	{
		Dictionary<object, Notification> _contextToNofication = new Dictionary<object, Notification>();

		List<TransportError> _errors;
		List<ITransportErrorProvider> _providers;
		Building _buildingCache;

		public override bool IsRequirementMet()
		{
			return !_providers.Any(x => x.hasErrors);
		}

		public override void GetNotifications(ICollection<Notification> notifications)
		{
			_errors.Clear();
			foreach (ITransportErrorProvider provider in _providers)
			{
				provider.GetTransportErrors(_errors);
			}

			foreach (TransportError error in _errors)
			{
				// Errors without a context are skipped, because the context is the key of the
				// notification cache.
				if (error.context == null)
				{
					continue;
				}

				Notification notification;
				// A context seen on an earlier poll reuses its notification; only specification
				// and context are refreshed.
				if (!_contextToNofication.TryGetValue(error.context, out notification))
				{
					notification = new Notification();
					notification.target = _buildingCache;
					_contextToNofication[error.context] = notification;
				}

				notification.specification = error.type.notification;
				notification.context = error.context;
				notifications.Add(notification);
			}
		}

		private void Awake()
		{
			_errors = new List<TransportError>();
			_providers = new List<ITransportErrorProvider>();
			_buildingCache = GetComponent<Building>();
			GetComponents(_providers);
		}
	}
}
