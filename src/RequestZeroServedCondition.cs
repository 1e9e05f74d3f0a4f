/*
 * Triggers help when a request is served zero. It can be limited to the local player and passes
 * the product name as the product argument.
 */
using ProjectAutomata.Events;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {

	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Request Zero Served" )]
	public class RequestZeroServedCondition : HelpCondition<RequestZeroServedEvent> {
		public bool humanOnly;

		protected override bool Handle( RequestZeroServedEvent e, IDictionary<string, object> arguments ) {
			// This is a reference comparison, so only the very same player object passes.
			if ( humanOnly && !ReferenceEquals(e.owner, Player.localPlayer) ) return false;

			arguments.Add( "product", e.productDefinition.productName );

			return true;
		}
	}
}
