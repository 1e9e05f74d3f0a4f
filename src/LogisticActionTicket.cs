/*
 * A ticket that moves one product from network users to destinations, one delivery at a time.
 * Initialize fixes the product from the first action, and AddDelivery queues more actions and adds
 * to the total amount. StartTicket dispatches the first queued delivery. Each time the current
 * transport request reports its deliveries done, the next one starts; when the queue is empty,
 * onCompleted fires. A failed request completes the ticket early. Events carry the ticket's pool
 * handle. Clear resets the ticket for reuse and cancels any open request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class LogisticActionTicket
	{
		[Serializable]
		public enum TicketActionType
		{
			PICKUP_ENDPOINT,
			DELIVER_NETWORK,
			DELIVER_ENDPOINT,
		}

		[SavegameSpecialSerialized]
		public struct LogisticAction
		{
			[SavegameSerialized]
			public TicketActionType type;
			[SavegameSerialized]
			public LogisticNetworkUser user;
			[SavegameSerialized]
			public BuildingLogistics destination;
			[SavegameSerialized]
			public int pickedUpAmount;
		}

		public event Action<LogisticActionTicketHandle, Vehicle, float> paidForDispatch;
		public event Action<LogisticActionTicketHandle> onCompleted;

		[SavegameSerialized]
		int _amount;
		public int amount
		{
			get
			{
				return _amount;
			}
		}

		[SavegameSerialized]
		ProductDefinition _product;
		public ProductDefinition product
		{
			get
			{
				return _product;
			}
		}

		/// <summary>
		/// A queue consumed from the front by StartNextDelivery.
		/// </summary>
		[SavegameSerialized]
		List<LogisticAction> _deliveryActions = new List<LogisticAction>();

		/// <summary>
		/// Holds INVALID whenever no request is in flight; CleanUpCurrentDelivery resets it to
		/// that.
		/// </summary>
		[SavegameSerialized]
		TransportRequestHandle _currentDelivery = TransportRequestHandle.INVALID;

		[Obsolete("Pickups are no longer needed with new shared depot storage.")]
		List<LogisticAction> _pickupActions;

		[Obsolete("Pickups are no longer needed with new shared depot storage.")]
		List<TransportRequestHandle> _currentPickups;

		/// <summary>
		/// Created once in the constructor, so subscribing and unsubscribing do not allocate a new
		/// delegate each time.
		/// </summary>
		Action<TransportRequestHandle> _onCurrentDeliveryDeliveriesCompletedDelegate;
		Action<TransportRequestHandle> _onCurrentDeliveryCompletedDelegate;
		Action<TransportRequestHandle, Vehicle, float> _onPaidForDispatch;

		public LogisticActionTicket()
		{
			_onCurrentDeliveryDeliveriesCompletedDelegate = new Action<TransportRequestHandle>(OnCurrentDeliveryDeliveriesCompleted);
			_onCurrentDeliveryCompletedDelegate = new Action<TransportRequestHandle>(OnCurrentDeliveryCompleted);
			_onPaidForDispatch = new Action<TransportRequestHandle, Vehicle, float>(OnPaidForDispatch);
		}

		public void Complete()
		{
			onCompleted?.Invoke(ManagerBehaviour<AdvancedPooledEntityManager<LogisticActionTicketHandle, LogisticActionTicket>>.instance.GetHandle(this));
		}

		public void Clear()
		{
			_amount = 0;
			_product = default;
			_deliveryActions.Clear();

			this.paidForDispatch = null;
			this.onCompleted = null;

			// The handle is copied before CleanUpCurrentDelivery resets the field, so the cancel
			// still reaches the request. The handlers are removed first, so the ticket no longer
			// reacts to that request.
			TransportRequestHandle currentDelivery = _currentDelivery;
			CleanUpCurrentDelivery();
			if (currentDelivery.IsValidHandle)
			{
				currentDelivery.origin.transport.CancelRequest(currentDelivery);
			}
		}

		public void Initialize(LogisticRequestAction action)
		{
			// A ticket that already has a product counts as initialized, and a second Initialize
			// is refused.
			if (this.product)
			{
				Debug.LogError("Product already set when initializing a logistic ticket.");
				return;
			}
			AddDelivery(action);
			_product = action.product;
		}

		public void AddDelivery(LogisticRequestAction action)
		{
			if (action.amount <= 0)
			{
				Debug.LogError("Attempting to add delivery with amount <= 0.");
				return;
			}
			// Queued actions are always DELIVER_NETWORK, from the origin user to the destination
			// user's logistics; pickedUpAmount stays 0.
			this._deliveryActions.Add(new LogisticAction()
			{
				type = TicketActionType.DELIVER_NETWORK,
				user = action.originUser,
				destination = action.destinationUser.logistics,
			});
			// Amounts add up, for example actions of 5 and 3 give a ticket amount of 8.
			_amount = _amount + action.amount;
		}

		public void StartTicket()
		{
			// With nothing to move, the ticket completes at once without dispatching.
			if (_amount > 0)
			{
				StartNextDelivery();
			}
			else
			{
				Complete();
			}
		}

		void StartNextDelivery()
		{
			CleanUpCurrentDelivery();

			if (_deliveryActions.Count == 0)
			{
				Complete();
				return;
			}

			LogisticAction delivery = _deliveryActions[0];
			_deliveryActions.RemoveAt(0);

			// A destroyed destination or user is dropped and the next action is tried. An emptied
			// queue ends in Complete.
			if (!delivery.destination || !delivery.user)
			{
				StartNextDelivery();
				return;
			}

			// The amount is capped by what the sender holds, and the cap persists. For example,
			// with ticket amount 8 and storage 5, the request asks for 5 and _amount becomes 5,
			// which also caps later deliveries.
			_amount = Mathf.Min(this.amount, delivery.user.storage.Count(this.product));
			_currentDelivery = delivery.type == TicketActionType.DELIVER_NETWORK
				? delivery.user.DeliverToNetwork(delivery.destination, this.product, _amount)
				: delivery.user.DeliverToEndpoint(delivery.destination, this.product, _amount);
			_currentDelivery.paidForDispatch += _onPaidForDispatch;
			// deliveriesCompleted advances the queue, and completed is only used to catch failure.
			_currentDelivery.deliveriesCompleted += _onCurrentDeliveryDeliveriesCompletedDelegate;
			_currentDelivery.completed += _onCurrentDeliveryCompletedDelegate;
		}

		void OnCurrentDeliveryDeliveriesCompleted(TransportRequestHandle request)
		{
			// Will clean up current delivery.
			StartNextDelivery();
		}

		void OnCurrentDeliveryCompleted(TransportRequestHandle request)
		{
			// Ignores callbacks from a request this ticket has already moved past.
			if (!_currentDelivery.Equals(request))
			{
				return;
			}

			// Other final statuses do nothing here; progress is driven by deliveriesCompleted.
			if (request.status == TransportRequestStatus.FAILED)
			{
				// The transport failed, forget it :)
				CleanUpCurrentDelivery();
				Complete();
			}
		}

		void CleanUpCurrentDelivery()
		{
			if (!_currentDelivery.IsValidHandle)
			{
				return;
			}

			_currentDelivery.completed -= _onCurrentDeliveryCompletedDelegate;
			_currentDelivery.deliveriesCompleted -= _onCurrentDeliveryDeliveriesCompletedDelegate;
			_currentDelivery.paidForDispatch -= _onPaidForDispatch;
			_currentDelivery = TransportRequestHandle.INVALID;
		}

		void OnPaidForDispatch(TransportRequestHandle request, Vehicle vehicle, float paidAmount)
		{
			// Re-raised with the ticket's handle looked up from the pool manager, not with the
			// transport request.
			paidForDispatch?.Invoke(ManagerBehaviour<AdvancedPooledEntityManager<LogisticActionTicketHandle, LogisticActionTicket>>.instance.GetHandle(this), vehicle, paidAmount);
		}

		public void AfterSavegameLoad()
		{
			// Handler subscriptions are not part of the savegame, so the progress and completion
			// handlers are hooked to the restored request again.
			if (_currentDelivery.IsValidHandle)
			{
				_currentDelivery.deliveriesCompleted += _onCurrentDeliveryDeliveriesCompletedDelegate;
				_currentDelivery.completed += _onCurrentDeliveryCompletedDelegate;
			}
		}
	}
}
