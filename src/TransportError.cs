/*
 * A transport error pairs a TransportErrorType asset, which supplies the notification to show,
 * with an optional context object. NONE has no type. IsError uses Unity's object-to-bool
 * conversion, so it is false for NONE or a destroyed type. Equality compares both type and context
 * by reference.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	public struct TransportError : IEquatable<TransportError>
	{
		public static readonly TransportError NONE = default;

		public readonly TransportErrorType type;
		public readonly object context;

		public TransportError(TransportErrorType type, object context)
		{
			this.type = type;
			this.context = context;
		}

		public static bool IsError(TransportError error)
		{
			return error.type;
		}

		public override int GetHashCode()
		{
			int hash = type.GetInstanceID();
			if (context != null)
			{
				// A null context leaves only the type's instance id in the hash, matching Equals,
				// where two null contexts are equal.
				hash = hash ^ context.GetHashCode();
			}
			return hash;
		}

		public override bool Equals(object obj)
		{
			return this.Equals((TransportError)obj);
		}

		public bool Equals(TransportError other)
		{
			// context is typed object, so == here compares references and does not call any Equals
			// override.
			return this.type == other.type && this.context == other.context;
		}
	}

	[CreateAssetMenu]
	public class TransportErrorType : ScriptableObject
	{
		[GameDataObjectProperty(typeof(NotificationSpecification), null)]
		public NotificationSpecification notification;

		public TransportError CreateError(object context)
		{
			return new TransportError(this, context);
		}
	}
}
