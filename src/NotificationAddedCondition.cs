/*
 * Triggers help when a notification is added. With specification set, only notifications using
 * that specification match; left empty, every notification matches.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {
	
	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Notification Added" )]
	public class NotificationAddedCondition : HelpCondition<NotificationAddedEvent> {
		public NotificationSpecification specification;

		protected override bool Handle( NotificationAddedEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			if ( specification && e.notification.specification != specification ) return false;

			return true;
		}
	}
}
