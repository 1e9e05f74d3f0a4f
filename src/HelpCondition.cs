/*
 * Base for help triggers: each concrete condition listens for one event type on the
 * EventDispatcher and filters it in Handle. On a match it asks HelpManager to show its HelpInfo,
 * together with any arguments Handle added.
 */
using ProjectAutomata.Events;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {

	public abstract class HelpCondition : ScriptableObject, IGameDataObject {
		[GameDataObjectProperty( typeof( HelpInfo ) )]
		public HelpInfo info;

		public string groupName => info.groupName;

		public DataCategory category => info.category;

		public abstract void SubscribeToEvents( EventDispatcher dispatcher );

		public abstract void UnsubscribeFromEvents( EventDispatcher dispatcher );
	}

	public abstract class HelpCondition<T> : HelpCondition {
		public override void SubscribeToEvents( EventDispatcher dispatcher ) {
			dispatcher.AddReceiver<T>( this, HandleInternal );
		}

		public override void UnsubscribeFromEvents( EventDispatcher dispatcher ) {
			dispatcher.RemoveReceiver<T>( this );
		}

		/// <summary>
		/// Borrows a pooled dictionary for Handle to fill and returns it to the pool after TryShow.
		/// Show copies the entries into the manager's own dictionary before the pool gets it back.
		/// </summary>
		private void HandleInternal( T e ) {
			Dictionary<string, object> arguments = DictionaryPool<string, object>.Get();
			if ( Handle( e, arguments ) ) {
				HelpManager.instance.TryShow( info, arguments );
			}
			DictionaryPool<string, object>.Return( arguments );
		}

		protected abstract bool Handle( T e, IDictionary<string, object> arguments );
	}
}
