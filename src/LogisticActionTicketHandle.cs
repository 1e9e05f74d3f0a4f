/*
 * A value-type handle to a pooled LogisticActionTicket, identified by the saved id. It resolves
 * the ticket lazily through the pool manager and forwards calls and events to it. Equality and
 * hashing use only the id, so copies with and without a cached ticket compare equal.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public struct LogisticActionTicketHandle : IEquatable<LogisticActionTicketHandle>
	{
		public static LogisticActionTicketHandle INVALID = new LogisticActionTicketHandle(SequentialPooledEntityManager<LogisticActionTicketHandle, LogisticActionTicket>.INVALID_ID);

		[SavegameSerialized]
		ulong _id;

		LogisticActionTicket _cache;

		public LogisticActionTicketHandle(ulong id)
		{
			_id = id;
			_cache = null;
		}

		public LogisticActionTicketHandle(ulong id, LogisticActionTicket ticket)
		{
			_id = id;
			_cache = ticket;
		}

		LogisticActionTicket _ticket
		{
			get
			{
				// The handle is a struct, so the cache is filled only in the copy the access went
				// through; other copies look the ticket up again.
				if (_cache == null)
				{
					_cache = ManagerBehaviour<AdvancedPooledEntityManager<LogisticActionTicketHandle, LogisticActionTicket>>.instance.GetEntity(this);
				}
				return _cache;
			}
		}

		public ulong ticketId => _id;

		/// <summary>
		/// Asks the pool manager each time and never touches the cache, so it reflects whether the
		/// ticket is still in the pool.
		/// </summary>
		public bool isValidHandle => ManagerBehaviour<AdvancedPooledEntityManager<LogisticActionTicketHandle, LogisticActionTicket>>.instance.HasEntity(this);
		public int amount => _ticket.amount;
		public ProductDefinition product => _ticket.product;

		public event Action<LogisticActionTicketHandle, Vehicle, float> paidForDispatch
		{
			add
			{
				_ticket.paidForDispatch += value;
			}
			remove
			{
				_ticket.paidForDispatch -= value;
			}
		}

		public event Action<LogisticActionTicketHandle> onCompleted
		{
			add
			{
				_ticket.onCompleted += value;
			}
			remove
			{
				_ticket.onCompleted -= value;
			}
		}

		public void AddDelivery(LogisticRequestAction pickup)
		{
			_ticket.AddDelivery(pickup);
		}

		public void Complete()
		{
			_ticket.Complete();
		}

		public void Initialize(LogisticRequestAction action)
		{
			_ticket.Initialize(action);
		}

		public void StartTicket()
		{
			_ticket.StartTicket();
		}

		public override int GetHashCode()
		{
			// Taking the id modulo int.MaxValue keeps the cast in range; for example, id
			// int.MaxValue + 5 hashes to 5.
			return (int)(_id % int.MaxValue);
		}

		public bool Equals(LogisticActionTicketHandle other)
		{
			return other._id == this._id;
		}
	}
}
